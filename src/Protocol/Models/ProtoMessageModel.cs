using LorvoVel.CodeGen.Models;

namespace LorvoVel.CodeGen.Protocol.Models;

/// <summary>
/// 从一个消息类型中提取出的数据模型。
/// </summary>
public sealed record ProtoMessageModel
{
    /// <summary>消息所在的命名空间。</summary>
    public required string Namespace { get; init; }

    /// <summary>消息类名本身，如 <c>LoginReq</c>。</summary>
    public required string ClassName { get; init; }

    /// <summary>消息的完整类型名。</summary>
    public required string FullTypeName { get; init; }

    /// <summary>对应的 Protocol Buffers 消息名。</summary>
    public required string ProtoName { get; init; }

    /// <summary>消息的描述文本。</summary>
    public string? Description { get; init; }

    /// <summary>
    /// 本消息的所有字段。
    /// </summary>
    public required EquatableArray<ProtoFieldModel> Fields { get; init; }

    /// <summary>
    /// 相等性比较基于全部属性，哈希仅基于 <see cref="FullTypeName"/>。
    /// </summary>
    public bool Equals(ProtoMessageModel? other)
    {
        // Hashing only FullTypeName keeps equal models on equal hashes, since equal models always
        // share it.
        if (other is null) return false;
        // Fields compares through EquatableArray's == operator, so whether arrays match by element
        // contents or by reference depends on that type's operator.
        return FullTypeName == other.FullTypeName && Namespace == other.Namespace && ClassName == other.ClassName &&
               ProtoName == other.ProtoName && Description == other.Description && Fields == other.Fields;
    }

    /// <inheritdoc/>
    public override int GetHashCode() => FullTypeName.GetHashCode();
}
