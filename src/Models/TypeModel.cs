namespace LorvoVel.CodeGen.Models;

/// <summary>
/// 类型模型
/// </summary>
public sealed record TypeModel
{
    /// <summary>
    /// 类型名称（不带命名空间）
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// 命名空间
    /// </summary>
    public string? Namespace { get; init; }

    /// <summary>
    /// 完整类型名称（含命名空间）
    /// </summary>
    public required string FullName { get; init; }

    /// <summary>
    /// 是否为泛型类型
    /// </summary>
    public bool IsGeneric { get; init; }

    /// <summary>
    /// 泛型类型参数
    /// </summary>
    public EquatableArray<TypeModel> TypeArguments { get; init; } = EquatableArray<TypeModel>.Empty;

    /// <summary>
    /// 是否为可空类型
    /// </summary>
    public bool IsNullable { get; init; }

    /// <summary>
    /// 是否为数组类型
    /// </summary>
    public bool IsArray { get; init; }

    /// <summary>
    /// 元素类型（数组类型时）
    /// </summary>
    public TypeModel? ElementType { get; init; }

    /// <summary>
    /// 转换为代码字符串
    /// </summary>
    public string ToCodeString()
    {
        // The suffix is added only when absent, so a FullName already ending in "?" never becomes
        // "??".
        if (IsNullable && !FullName.EndsWith("?"))
        {
            return FullName + "?";
        }

        return FullName;
    }

    /// <summary>
    /// 转换为全局命名空间标识
    /// </summary>
    public string ToGlobalCodeString()
    {
        // Prefixing is idempotent: "global::System.Int32" stays as is, "System.Int32" becomes
        // "global::System.Int32".
        if (FullName.StartsWith("global::"))
        {
            return FullName;
        }

        return "global::" + FullName;
    }

    /// <summary>
    /// 按完整类型名称、可空性和数组性比较
    /// </summary>
    public bool Equals(TypeModel? other)
    {
        // Equality ignores Name, Namespace, TypeArguments and ElementType; two models differing
        // only there compare equal.
        if (other is null)
        {
            return false;
        }

        return FullName == other.FullName && IsNullable == other.IsNullable && IsArray == other.IsArray;
    }

    public override int GetHashCode()
    {
        // Hashes the same three fields Equals compares, keeping equal models in one hash bucket.
        return HashCode.Combine(FullName, IsNullable, IsArray);
    }
}
