/*
 * Emits one model as code for a chosen output target and reports which targets it supports.
 */
using System.Collections.Generic;

namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 多目标平台发射器
/// </summary>
public interface IMultiTargetEmitter<in TModel>
{
    string Emit(TModel model, EmitTarget target, GeneratorContext context);
    IEnumerable<EmitTarget> SupportedTargets { get; }
}
