/*
 * Reads Roslyn attribute data for code generation: it finds attributes on a symbol by comparing
 * each attribute class's display string with a given name, then pulls constructor and named
 * arguments out as typed values, arrays, type symbols or a name-to-value dictionary. Every lookup
 * first checks that the argument exists and is not null, and returns a default, an empty array or
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace LorvoVel.CodeGen.Analyzers;

/// <summary>
/// 通用特性分析器，提供特性查询和解析功能
/// </summary>
public static class AttributeAnalyzer
{
    #region 按名称查询

    /// <summary>
    /// 检查符号是否具有指定完整名称的特性
    /// </summary>
    public static bool HasAttribute(ISymbol symbol, string attributeFullName)
    {
        // The name must equal the class's default display string exactly. Attributes whose class
        // is null never match.
        return symbol.GetAttributes().Any(a => a.AttributeClass?.ToDisplayString() == attributeFullName);
    }

    /// <summary>
    /// 获取指定名称的特性数据
    /// </summary>
    public static AttributeData GetAttribute(ISymbol symbol, string attributeFullName)
    {
        // Returns the first match in the order Roslyn lists the attributes, or null when none
        // matches.
        return symbol.GetAttributes().FirstOrDefault(a => a.AttributeClass?.ToDisplayString() == attributeFullName);
    }

    /// <summary>
    /// 获取指定名称的所有特性数据
    /// </summary>
    public static IEnumerable<AttributeData> GetAttributes(ISymbol symbol, string attributeFullName)
    {
        // The filter is deferred, so it runs each time the result is enumerated.
        return symbol.GetAttributes().Where(a => a.AttributeClass?.ToDisplayString() == attributeFullName);
    }

    #endregion

    #region 构造函数参数

    /// <summary>
    /// 获取特性构造函数参数值
    /// </summary>
    /// <typeparam name="T">期望的类型</typeparam>
    public static T GetConstructorArgument<T>(AttributeData attribute, int index)
    {
        // An index past the last argument gives default(T), the same as an argument written as
        // null, so callers cannot tell the two apart.
        if (index >= attribute.ConstructorArguments.Length)
        {
            return default;
        }

        var arg = attribute.ConstructorArguments[index];
        if (arg.IsNull)
        {
            return default;
        }

        // This is an unboxing or reference cast, so T must match the stored type exactly: an int
        // argument read as long throws. An array argument throws at Value and must go through
        // GetConstructorArgumentArray.
        return (T)arg.Value;
    }

    /// <summary>
    /// 获取特性命名参数值
    /// </summary>
    /// <typeparam name="T">期望的类型</typeparam>
    public static T GetNamedArgument<T>(AttributeData attribute, string name)
    {
        // When no named argument has this name, FirstOrDefault yields a default pair whose Key is
        // null, which the check below catches.
        var namedArg = attribute.NamedArguments.FirstOrDefault(na => na.Key == name);
        if (namedArg.Key == null || namedArg.Value.IsNull)
        {
            return default;
        }

        return (T)namedArg.Value.Value;
    }

    /// <summary>
    /// 尝试获取构造函数参数值
    /// </summary>
    public static bool TryGetConstructorArgument<T>(AttributeData attribute, int index, out T value)
    {
        value = default;
        if (index >= attribute.ConstructorArguments.Length)
        {
            return false;
        }

        var arg = attribute.ConstructorArguments[index];
        if (arg.IsNull)
        {
            return false;
        }

        // Same cast rule as GetConstructorArgument; false only means missing or null, while a
        // wrong T still throws.
        value = (T)arg.Value;
        return true;
    }

    /// <summary>
    /// 尝试获取命名参数值
    /// </summary>
    public static bool TryGetNamedArgument<T>(AttributeData attribute, string name, out T value)
    {
        value = default;
        var namedArg = attribute.NamedArguments.FirstOrDefault(na => na.Key == name);
        if (namedArg.Key == null || namedArg.Value.IsNull)
        {
            return false;
        }

        value = (T)namedArg.Value.Value;
        return true;
    }

    #endregion

    #region 数组参数

    /// <summary>
    /// 获取构造函数中数组类型参数（如 params object[] Parameters）
    /// </summary>
    public static T[] GetConstructorArgumentArray<T>(AttributeData attribute, int index)
    {
        if (index >= attribute.ConstructorArguments.Length)
        {
            return Array.Empty<T>();
        }

        var arg = attribute.ConstructorArguments[index];
        // A constant that is not an array gives an empty result, since Roslyn refuses its Values.
        if (arg.IsNull || arg.Kind != TypedConstantKind.Array)
        {
            return Array.Empty<T>();
        }

        // Null elements are dropped, so positions shift: an argument written as { "a", null, "b" }
        // comes back as ["a", "b"].
        return arg.Values.Where(v => !v.IsNull).Select(v => (T)v.Value).ToArray();
    }

    #endregion

    #region 类型参数

    /// <summary>
    /// 获取构造函数中的类型参数
    /// </summary>
    public static ITypeSymbol GetConstructorArgumentType(AttributeData attribute, int index)
    {
        if (index >= attribute.ConstructorArguments.Length)
        {
            return null;
        }

        var arg = attribute.ConstructorArguments[index];
        if (arg.IsNull)
        {
            return null;
        }

        // An argument that is not a type, such as a string, gives null here rather than throwing.
        return arg.Value as ITypeSymbol;
    }

    #endregion

    #region 转换方法

    /// <summary>
    /// 将特性数据转换为参数字典（用于调试或生成）
    /// </summary>
    public static Dictionary<string, object> ToArgumentDictionary(AttributeData attribute)
    {
        var result = new Dictionary<string, object>();

        // 构造函数参数（使用默认名称）
        for (int i = 0; i < attribute.ConstructorArguments.Length; i++)
        {
            var arg = attribute.ConstructorArguments[i];
            // Positional arguments get keys arg0, arg1 and so on, in constructor order.
            result[$"arg{i}"] = ToArgumentValue(arg);
        }

        // 命名参数
        foreach (var namedArg in attribute.NamedArguments)
        {
            // Named arguments are written after the positional ones, so a named argument called
            // arg0 replaces the first positional entry.
            result[namedArg.Key] = ToArgumentValue(namedArg.Value);
        }

        return result;
    }

    /// <summary>
    /// An array argument, whose Value Roslyn refuses, becomes an array of its non-null elements'
    /// values, as GetConstructorArgumentArray reads them.
    /// </summary>
    private static object ToArgumentValue(TypedConstant arg)
    {
        if (arg.IsNull)
        {
            return null;
        }

        return arg.Kind == TypedConstantKind.Array
            ? arg.Values.Where(v => !v.IsNull).Select(v => v.Value).ToArray()
            : arg.Value;
    }

    #endregion
}
