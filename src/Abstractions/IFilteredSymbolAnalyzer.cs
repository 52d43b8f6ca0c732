/*
 * Extends the symbol analyzer with a yes-or-no check on whether a symbol should be analyzed.
 */
using Microsoft.CodeAnalysis;

namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 可过滤的符号分析器
/// </summary>
public interface IFilteredSymbolAnalyzer<out TModel> : ISymbolAnalyzer<TModel>
{
    bool ShouldAnalyze(ISymbol symbol);
}
