using Microsoft.CodeAnalysis;
using System.Threading;

namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 符号分析器接口
/// </summary>
public interface ISymbolAnalyzer<out TModel>
{
    /// <summary>
    /// 分析符号并返回数据模型
    /// </summary>
    TModel Analyze(ISymbol symbol, CancellationToken ct = default);
}
