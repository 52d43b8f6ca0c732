/*
 * Builds a model from a method symbol, with an optional cancellation token.
 */
using Microsoft.CodeAnalysis;
using System.Threading;

namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 方法符号分析器
/// </summary>
public interface IMethodSymbolAnalyzer<out TModel>
{
    TModel Analyze(IMethodSymbol methodSymbol, CancellationToken ct = default);
}
