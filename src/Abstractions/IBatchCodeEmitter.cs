/*
 * Emits one code string from a whole list of models under one context.
 */
using System.Collections.Generic;

namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 批量代码发射器
/// </summary>
public interface IBatchCodeEmitter<in TModel>
{
    string Emit(IReadOnlyList<TModel> models, GeneratorContext context);
}
