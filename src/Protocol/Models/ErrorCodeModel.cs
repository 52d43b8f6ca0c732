namespace LorvoVel.CodeGen.Protocol.Models;

/// <summary>
/// 错误码模型
/// </summary>
public sealed record ErrorCodeModel
{
    /// <summary>
    /// 错误码
    /// </summary>
    public required int Code { get; init; }

    /// <summary>
    /// 名称
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// 描述
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// 分类
    /// </summary>
    public string? Category { get; init; }

    /// <summary>
    /// 模块
    /// </summary>
    public string? Module { get; init; }
}

/// <summary>
/// 错误码集合模型
/// </summary>
public sealed record ErrorCodeContainerModel
{
    /// <summary>
    /// 类名
    /// </summary>
    public required string ClassName { get; init; }

    /// <summary>
    /// 命名空间
    /// </summary>
    public required string Namespace { get; init; }

    /// <summary>
    /// 模块
    /// </summary>
    public string? Module { get; init; }

    /// <summary>
    /// 错误码列表
    /// </summary>
    public required IReadOnlyList<ErrorCodeModel> ErrorCodes { get; init; }
}
