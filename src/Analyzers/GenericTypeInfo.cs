using Microsoft.CodeAnalysis;

namespace LorvoVel.CodeGen.Analyzers;

/// <summary>
/// 封装泛型类型的信息（例如从 <c>BroadcastMessage&lt;ServerTimeMessage&gt;</c> 中提取）。
/// </summary>
/// <param name="GenericDefinition">泛型定义名（例如 BroadcastMessage`1）。</param>
/// <param name="TypeArguments">类型实参数组（例如 [ServerTimeMessage]）。</param>
public readonly record struct GenericTypeInfo(string GenericDefinition, ITypeSymbol[] TypeArguments);
