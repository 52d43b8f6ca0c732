namespace LorvoVel.CodeGen.Protocol.Models;

/// <summary>
/// Protobuf 字段模型
/// </summary>
public sealed record ProtoFieldModel
{
    /// <summary>
    /// C# 属性名
    /// </summary>
    public required string PropertyName { get; init; }

    /// <summary>
    /// Proto 字段名（snake_case）
    /// </summary>
    public required string ProtoFieldName { get; init; }

    /// <summary>
    /// 字段编号
    /// </summary>
    public required int FieldNumber { get; init; }

    /// <summary>
    /// 完整类型名
    /// </summary>
    public required string TypeName { get; init; }

    /// <summary>
    /// Proto 类型名
    /// </summary>
    public required string ProtoTypeName { get; init; }

    /// <summary>
    /// 是否为可空类型
    /// </summary>
    public bool IsNullable { get; init; }

    /// <summary>
    /// 是否为集合类型
    /// </summary>
    public bool IsList { get; init; }

    /// <summary>
    /// 集合元素类型
    /// </summary>
    public string? ElementTypeName { get; init; }

    /// <summary>
    /// 是否为嵌套消息
    /// </summary>
    public bool IsNestedMessage { get; init; }

    /// <summary>
    /// Every property counts toward equality, so incremental caching sees a change to any of them.
    /// </summary>
    public bool Equals(ProtoFieldModel? other)
    {
        if (other is null)
        {
            return false;
        }

        return PropertyName == other.PropertyName && FieldNumber == other.FieldNumber && TypeName == other.TypeName &&
               ProtoFieldName == other.ProtoFieldName && ProtoTypeName == other.ProtoTypeName && IsNullable == other.IsNullable &&
               IsList == other.IsList && ElementTypeName == other.ElementTypeName && IsNestedMessage == other.IsNestedMessage;
    }

    /// <summary>
    /// Hashes a subset of the fields Equals compares, so equal models always hash equally. Any
    /// field added here must also be compared in Equals.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(PropertyName, FieldNumber);
}
