/*
 * Generates any number of sources from a whole list of models in one call.
 */
using System.Collections.Generic;

namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 批量代码生成器接口（聚合输出）
/// </summary>
public interface IBatchCodeGenerator<in TModel>
{
    IEnumerable<GeneratedSource> Generate(
        IReadOnlyList<TModel> models,
        GeneratorContext context);
}
