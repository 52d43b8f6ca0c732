/*
 * Distinguishes synchronous code from Task, ValueTask and their generic result forms.
 */
namespace LorvoVel.CodeGen.Analyzers;

/// <summary>
/// 异步类型
/// </summary>
public enum AsyncKind
{
    Sync,
    Task,
    ValueTask,
    TaskOfT,
    ValueTaskOfT
}
