/*
 * Generates any number of sources from one model, given the shared generator context.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;

namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 代码生成器接口
/// </summary>
public interface ICodeGenerator<in TModel>
{
    IEnumerable<GeneratedSource> Generate(
        TModel model,
        GeneratorContext context);
}
