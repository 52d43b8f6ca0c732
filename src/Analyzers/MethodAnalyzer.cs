/*
 * Turns Roslyn method symbols into strings and cached parameter data for generated code: display
 * signatures, accessibility and modifier text, per-parameter records, and lookups of parameters by
 * type name. Type checks compare display strings, except HasParameterAssignableTo and the async
 * checks, which hand over to TypeAnalyzer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;

namespace LorvoVel.CodeGen.Analyzers;

#region 数据结构

/// <summary>
/// 方法参数信息（使用 struct 优化内存布局）
/// </summary>
/// <remarks>
/// 缓存参数信息，避免多次访问 IParameterSymbol。
/// 包含完整类型符号用于更安全的类型比较。
/// </remarks>
public readonly record struct ParameterInfo(
    string Name,
    ITypeSymbol TypeSymbol,
    string TypeName,
    bool HasDefaultValue,
    object DefaultValue,
    RefKind RefKind)
{
    /// <summary>
    /// 是否为 ref 参数
    /// </summary>
    public bool IsRef => RefKind == RefKind.Ref;

    /// <summary>
    /// 是否为 out 参数
    /// </summary>
    public bool IsOut => RefKind == RefKind.Out;

    /// <summary>
    /// 是否为 in 参数
    /// </summary>
    public bool IsIn => RefKind == RefKind.In;
}

#endregion

#region 方法分析器

/// <summary>
/// 方法符号分析器
/// </summary>
public static class MethodAnalyzer
{
    /// <summary>
    /// 获取方法签名
    /// </summary>
    public static string GetSignature(IMethodSymbol method, bool includeReturnType = true)
    {
        // Builds each parameter from its type display string and name only, so ref, out, in and
        // params are left out, and the method name carries no type parameter list. For example, a
        // method returning Task<int> with one string parameter gives
        // "System.Threading.Tasks.Task<int> Run(string name)".
        var paramsStr = string.Join(", ", method.Parameters.Select(p => $"{p.Type.ToDisplayString()} {p.Name}"));
        var returnStr = method.ReturnType.ToDisplayString();
        var name = method.Name;

        return includeReturnType ? $"{returnStr} {name}({paramsStr})" : $"{name}({paramsStr})";
    }

    /// <summary>
    /// 检查方法的返回类型
    /// </summary>
    public static AsyncTypeInfo AnalyzeReturnType(IMethodSymbol method)
    {
        return TypeAnalyzer.AnalyzeAsyncType(method.ReturnType);
    }

    /// <summary>
    /// 检查方法是否为异步方法（async 关键字或返回 Task）
    /// </summary>
    public static bool IsAsyncMethod(IMethodSymbol method)
    {
        // True for any method marked async, including async void, or for a return type that
        // TypeAnalyzer.AnalyzeAsyncType reports as async.
        return method.IsAsync || AnalyzeReturnType(method).IsAsync;
    }

    /// <summary>
    /// 获取方法的参数列表（包含类型名缓存，避免重复调用 ToDisplayString()）
    /// </summary>
    public static IReadOnlyList<ParameterInfo> GetParameters(IMethodSymbol method)
    {
        // ToArray runs each ToDisplayString once here. DefaultValue is null both when there is no
        // default and when the default is null, so HasDefaultValue is what tells them apart.
        return method.Parameters.Select(p => new ParameterInfo(
            p.Name,
            p.Type,
            p.Type.ToDisplayString(),
            p.HasExplicitDefaultValue,
            p.HasExplicitDefaultValue ? p.ExplicitDefaultValue : null,
            p.RefKind
        )).ToArray();
    }

    /// <summary>
    /// 检查方法是否具有指定类型的参数
    /// </summary>
    public static bool HasParameterOfType(IMethodSymbol method, string typeFullName)
    {
        // Exact match on the display string: a special type displays as its keyword, so "int"
        // matches where "System.Int32" does not.
        return method.Parameters.Any(p => p.Type.ToDisplayString() == typeFullName);
    }

    /// <summary>
    /// 获取指定类型参数的索引
    /// </summary>
    public static int? GetParameterIndexOfType(IMethodSymbol method, string typeFullName)
    {
        // Returns the zero-based index of the first match. For (string a, CancellationToken ct)
        // and "System.Threading.CancellationToken" it gives 1, and null when nothing matches.
        for (int i = 0; i < method.Parameters.Length; i++)
        {
            if (method.Parameters[i].Type.ToDisplayString() == typeFullName)
            {
                return i;
            }
        }
        return null;
    }

    /// <summary>
    /// 检查方法是否具有可赋值给指定类型的参数
    /// </summary>
    public static bool HasParameterAssignableTo(IMethodSymbol method, string baseTypeFullName)
    {
        return method.Parameters.Any(p => TypeAnalyzer.IsAssignableTo(p.Type, baseTypeFullName));
    }

    /// <summary>
    /// 获取方法的修饰符字符串
    /// </summary>
    public static string GetAccessibilityString(IMethodSymbol method)
    {
        // Accessibilities not listed, such as NotApplicable, give an empty string, which
        // GetModifiersString then drops.
        return method.DeclaredAccessibility switch
        {
            Accessibility.Public => "public",
            Accessibility.Private => "private",
            Accessibility.Protected => "protected",
            Accessibility.Internal => "internal",
            Accessibility.ProtectedOrInternal => "protected internal",
            Accessibility.ProtectedAndInternal => "private protected",
            _ => ""
        };
    }

    /// <summary>
    /// 获取方法的完整修饰符（包含 static、virtual 等）
    /// </summary>
    public static string GetModifiersString(IMethodSymbol method)
    {
        // Modifiers come out in a fixed order: accessibility, static, virtual, override, abstract,
        // sealed, async. A sealed override therefore gives "public override sealed". No other
        // modifiers are emitted.
        var modifiers = new List<string>();

        modifiers.Add(GetAccessibilityString(method));

        if (method.IsStatic)
        {
            modifiers.Add("static");
        }
        if (method.IsVirtual)
        {
            modifiers.Add("virtual");
        }
        if (method.IsOverride)
        {
            modifiers.Add("override");
        }
        if (method.IsAbstract)
        {
            modifiers.Add("abstract");
        }
        if (method.IsSealed)
        {
            modifiers.Add("sealed");
        }
        if (method.IsAsync)
        {
            modifiers.Add("async");
        }

        return string.Join(" ", modifiers.Where(m => !string.IsNullOrEmpty(m)));
    }
}

#endregion
