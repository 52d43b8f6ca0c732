using LorvoVel.CodeGen.Models;

namespace LorvoVel.CodeGen.Protocol.Models;

/// <summary>
/// 协议枚举模型
/// </summary>
public sealed record ProtoEnumModel
{
    /// <summary>
    /// 命名空间
    /// </summary>
    public required string Namespace { get; init; }

    /// <summary>
    /// 枚举名
    /// </summary>
    public required string EnumName { get; init; }

    /// <summary>
    /// 完整类型名
    /// </summary>
    public required string FullTypeName { get; init; }

    /// <summary>
    /// Proto 名称
    /// </summary>
    public required string ProtoName { get; init; }

    /// <summary>
    /// 描述
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// 枚举值
    /// </summary>
    public required EquatableArray<ProtoEnumValueModel> Values { get; init; }

    /// <summary>
    /// Equality covers every property, so an edit to any of them alone reaches the cache.
    /// </summary>
    public bool Equals(ProtoEnumModel? other)
    {
        if (other is null)
        {
            return false;
        }

        // Values is compared with EquatableArray's operator, so the comparison depends on that
        // type's element-wise rule.
        return FullTypeName == other.FullTypeName && Namespace == other.Namespace && EnumName == other.EnumName &&
               ProtoName == other.ProtoName && Description == other.Description && Values == other.Values;
    }

    /// <summary>
    /// Hashes only FullTypeName. Enums differing only in values collide but still compare unequal,
    /// which keeps hash and Equals consistent.
    /// </summary>
    public override int GetHashCode() => FullTypeName.GetHashCode();
}

/// <summary>
/// 协议枚举值模型
/// </summary>
public sealed record ProtoEnumValueModel
{
    /// <summary>
    /// 值名称
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Proto 名称
    /// </summary>
    public required string ProtoName { get; init; }

    /// <summary>
    /// 枚举值
    /// </summary>
    public required int Value { get; init; }

    /// <summary>
    /// 描述
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Every property is compared; the hash covers Name and Value only.
    /// </summary>
    public bool Equals(ProtoEnumValueModel? other)
    {
        if (other is null)
        {
            return false;
        }

        return Name == other.Name && Value == other.Value && ProtoName == other.ProtoName && Description == other.Description;
    }

    public override int GetHashCode() => HashCode.Combine(Name, Value);
}
