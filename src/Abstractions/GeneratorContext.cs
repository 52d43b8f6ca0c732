namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 代码生成的全局上下文，传入各生成器。
/// 包含命名空间配置、格式选项等不随文件变化的共享数据。
/// </summary>
public sealed class GeneratorContext
{
    /// <summary>
    /// 生成代码的根命名空间。
    /// 例如 <c>"LorvoVel.Network.Protocol.GeneratedCode"</c>。
    /// </summary>
    public required string RootNamespace { get; init; }

    /// <summary>
    /// 当前程序集名。
    /// </summary>
    public required string AssemblyName { get; init; }

    /// <summary>
    /// 是否在文件头部嵌入生成时间戳。
    /// 默认为 false。
    /// </summary>
    public bool EmitTimestamp { get; init; } = false;

    /// <summary>
    /// 是否在每个文件头部添加 <c>#nullable enable</c> 指令。
    /// 默认为 true。
    /// </summary>
    public bool EmitNullableDirective { get; init; } = true;

    /// <summary>
    /// 是否在生成类型上添加 <c>[global::System.CodeDom.Compiler.GeneratedCodeAttribute]</c>。
    /// 默认为 true。
    /// </summary>
    public bool EmitGeneratedCodeAttribute { get; init; } = true;

    /// <summary>
    /// 生成器名称字符串。
    /// </summary>
    public string GeneratorName { get; init; } = "LorvoVel.CodeGen";

    /// <summary>
    /// 生成器版本字符串。
    /// </summary>
    public string GeneratorVersion { get; init; } = "1.0.0";

    /// <summary>
    /// 缩进字符串，默认 4 空格。
    /// </summary>
    public string IndentString { get; init; } = "    ";
}
