/*
 * Lists the output formats an emitter can be asked to produce.
 */
namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 目标输出类型
/// </summary>
public enum EmitTarget
{
    CSharp,
    TypeScript,
    Lua,
    Json,
    Markdown,
}
