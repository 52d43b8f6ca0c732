/*
 * Builds a model from a named type symbol, with an optional cancellation token.
 */
using Microsoft.CodeAnalysis;
using System.Threading;

namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 类型符号分析器
/// </summary>
public interface ITypeSymbolAnalyzer<out TModel>
{
    TModel Analyze(INamedTypeSymbol typeSymbol, CancellationToken ct = default);
}
