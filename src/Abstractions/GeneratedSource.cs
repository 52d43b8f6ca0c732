namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 已生成的源代码片段，可直接传给 Roslyn 的 AddSource。
/// </summary>
/// <param name="HintName">源文件名（不含路径，如 "LoginReq.g.cs"）。</param>
/// <param name="SourceText">生成的 C# 源代码文本。</param>
public readonly record struct GeneratedSource(string HintName, string SourceText);
