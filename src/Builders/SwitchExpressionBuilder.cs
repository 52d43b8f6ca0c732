/*
 * Collects the arms of a C# switch expression and writes them into the CodeBuilder it was created
 * from, using that builder's current indentation. Case, Cases and Default only record arms. Build
 * or BuildAsReturn then writes the header, each case arm followed by a comma, the default arm and
 * the closing brace. Recorded arms are never cleared, so a second build writes them all again.
 */
using System.Collections.Generic;

namespace LorvoVel.CodeGen.Builders;

/// <summary>
/// Switch Expression 构建器
/// </summary>
public sealed class SwitchExpressionBuilder
{
    private readonly CodeBuilder _builder;
    private readonly string _expression;
    /// <summary>
    /// Arms are written in the order they were added. Patterns and results are inserted verbatim,
    /// with no escaping.
    /// </summary>
    private readonly List<(string Pattern, string Result, string Comment)> _cases = new List<(string, string, string)>();
    /// <summary>
    /// Null until Default is called. A later call replaces the earlier default.
    /// </summary>
    private (string Result, string Comment)? _defaultCase;

    internal SwitchExpressionBuilder(CodeBuilder builder, string expression)
    {
        _builder = builder;
        _expression = expression;
    }

    /// <summary>
    /// 添加 case 分支
    /// </summary>
    /// <param name="pattern">匹配模式</param>
    /// <param name="result">结果表达式</param>
    /// <param name="comment">注释（可选）</param>
    public SwitchExpressionBuilder Case(string pattern, string result, string comment = null)
    {
        _cases.Add((pattern, result, comment));
        return this;
    }

    /// <summary>
    /// 批量添加 case 分支（相同的结果）
    /// </summary>
    /// <param name="patterns">匹配模式列表</param>
    /// <param name="result">结果表达式</param>
    public SwitchExpressionBuilder Cases(IEnumerable<string> patterns, string result)
    {
        foreach (var pattern in patterns)
        {
            // Each pattern becomes its own arm with the same result and no comment.
            _cases.Add((pattern, result, null));
        }
        return this;
    }

    /// <summary>
    /// 添加 default 分支
    /// </summary>
    /// <param name="result">结果表达式</param>
    /// <param name="comment">注释（可选）</param>
    public SwitchExpressionBuilder Default(string result, string comment = null)
    {
        _defaultCase = (result, comment);
        return this;
    }

    /// <summary>
    /// 构建 Switch Expression 并输出到 CodeBuilder
    /// </summary>
    /// <param name="assignTo">赋值目标（如 "var result"），为 null 时不赋值</param>
    /// <param name="terminateWithSemicolon">是否在末尾添加分号</param>
    public CodeBuilder Build(string assignTo = null, bool terminateWithSemicolon = true)
    {
        if (assignTo != null)
        {
            // With assignTo "var x", expression "kind", one case ("1", "\"a\"") and default
            // "\"z\"", this writes "var x = kind switch", "{", the indented lines "1 => \"a\","
            // and "_ => \"z\"", then "};".
            _builder.AppendLine($"{assignTo} = {_expression} switch");
        }
        else
        {
            _builder.AppendLine($"{_expression} switch");
        }

        _builder.AppendLine("{");
        _builder.Indent();

        // 输出各个 case
        foreach (var (pattern, result, comment) in _cases)
        {
            if (comment != null)
            {
                _builder.AppendLine($"// {comment}");
            }
            _builder.AppendLine($"{pattern} => {result},");
        }

        // 输出 default
        if (_defaultCase.HasValue)
        {
            var (result, comment) = _defaultCase.Value;
            if (comment != null)
            {
                _builder.AppendLine($"// {comment}");
            }

            // When the expression is terminated with a semicolon the default arm is the last one
            // and gets no comma. Otherwise it keeps a comma and the brace has no semicolon.
            // Without a default, the last case keeps its trailing comma, which C# accepts.
            if (terminateWithSemicolon)
            {
                _builder.AppendLine($"_ => {result}");
            }
            else
            {
                _builder.AppendLine($"_ => {result},");
            }
        }

        _builder.Outdent();

        if (terminateWithSemicolon)
        {
            _builder.AppendLine("};");
        }
        else
        {
            _builder.AppendLine("}");
        }

        return _builder;
    }

    /// <summary>
    /// 构建 Switch Expression 并作为直接返回值输出（使用 return 语句）
    /// </summary>
    public CodeBuilder BuildAsReturn()
    {
        // Append writes the indentation before "return ", AppendRaw continues on the same line,
        // and the empty AppendLine ends that line without adding indentation.
        _builder.Append("return ");
        _builder.AppendRaw($"{_expression} switch");
        _builder.AppendLine();
        _builder.AppendLine("{");
        _builder.Indent();

        // 输出各个 case
        foreach (var (pattern, result, comment) in _cases)
        {
            if (comment != null)
            {
                _builder.AppendLine($"// {comment}");
            }
            _builder.AppendLine($"{pattern} => {result},");
        }

        // 输出 default
        if (_defaultCase.HasValue)
        {
            var (result, comment) = _defaultCase.Value;
            if (comment != null)
            {
                _builder.AppendLine($"// {comment}");
            }
            // The default arm never gets a comma here, and the block always closes with "};",
            // since a return statement must end with a semicolon.
            _builder.AppendLine($"_ => {result}");
        }

        _builder.Outdent();
        _builder.AppendLine("};");

        return _builder;
    }
}
