using System;
using System.Text;

namespace LorvoVel.CodeGen.Builders;

/// <summary>
/// 统一的代码构建器，用于生成格式化的 C# 代码
/// </summary>
public sealed class CodeBuilder
{
    /// <summary>
    /// All text accumulates here, and ToString returns it as one string; nothing is flushed early,
    /// so the builder can be written to in any order of calls but only appends.
    /// </summary>
    private readonly StringBuilder _sb = new StringBuilder();
    private readonly string _indentString;
    /// <summary>
    /// Counts indent units, not characters; each unit writes one copy of _indentString, so level 3
    /// with four spaces gives 12 leading spaces.
    /// </summary>
    private int _indentLevel;

    /// <summary>
    /// 创建代码构建器
    /// </summary>
    /// <param name="indentString">缩进字符串（默认 4 个空格）</param>
    public CodeBuilder(string indentString = "    ")
    {
        _indentString = indentString;
    }

    /// <summary>
    /// 获取当前缩进级别
    /// </summary>
    public int IndentLevel => _indentLevel;

    /// <summary>
    /// 增加缩进级别
    /// </summary>
    public CodeBuilder Indent()
    {
        _indentLevel++;
        return this;
    }

    /// <summary>
    /// 减少缩进级别
    /// </summary>
    public CodeBuilder Outdent()
    {
        // Outdent at level zero is a no-op, so an extra Outdent or block dispose never throws or
        // goes negative; it only leaves later lines less indented than expected.
        if (_indentLevel > 0)
        {
            _indentLevel--;
        }
        return this;
    }

    /// <summary>
    /// 添加带换行的行
    /// </summary>
    /// <param name="line">行内容</param>
    public CodeBuilder AppendLine(string line)
    {
        // Indentation is written before every call, so two Append calls on the same line indent
        // twice; use AppendRaw for the continuation.
        AppendIndent();
        _sb.AppendLine(line);
        return this;
    }

    /// <summary>
    /// 添加空行
    /// </summary>
    public CodeBuilder AppendLine()
    {
        // A blank line gets no indent, so generated files carry no trailing whitespace on empty
        // lines.
        _sb.AppendLine();
        return this;
    }

    /// <summary>
    /// 添加文本（不换行）
    /// </summary>
    /// <param name="text">文本内容</param>
    public CodeBuilder Append(string text)
    {
        // Unlike AppendLine, this leaves the cursor mid-line; the next line must be finished with
        // AppendRaw or AppendRawLine, or indentation is repeated inside it.
        AppendIndent();
        _sb.Append(text);
        return this;
    }

    /// <summary>
    /// 添加原始文本（无缩进）
    /// </summary>
    /// <param name="text">文本内容</param>
    public CodeBuilder AppendRaw(string text)
    {
        _sb.Append(text);
        return this;
    }

    /// <summary>
    /// 添加原始行（无缩进）
    /// </summary>
    /// <param name="line">行内容</param>
    public CodeBuilder AppendRawLine(string line)
    {
        _sb.AppendLine(line);
        return this;
    }

    /// <summary>
    /// 批量添加多行内容
    /// </summary>
    /// <param name="multiLineText">多行文本（用换行符分隔）</param>
    public CodeBuilder AppendLines(string multiLineText)
    {
        // Splitting on both "\r\n" and "\n" keeps mixed line endings from leaving a stray '\r' on
        // a line; "\r\n" is listed first so it wins over its "\n" part.
        foreach (var line in multiLineText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
        {
            // Whitespace-only lines are written as truly empty lines, dropping both their own
            // spaces and the current indent.
            if (string.IsNullOrWhiteSpace(line))
            {
                _sb.AppendLine();
            }
            else
            {
                // Each line keeps its own leading spaces and gets the current indent added in
                // front, so pre-indented text is indented twice.
                AppendLine(line);
            }
        }
        return this;
    }

    #region 代码块（带大括号）

    /// <summary>
    /// 开始代码块并返回对象，用于实现 using 语法自动管理缩进
    /// </summary>
    /// <param name="header">代码块头部（如 "namespace X" 或 "class Y"）</param>
    public IDisposable Block(string header = null)
    {
        // A null header writes a bare brace pair, which suits a nested scope block; an empty
        // string instead writes an indented empty line.
        if (header != null)
        {
            AppendLine(header);
        }
        AppendLine("{");
        Indent();
        // Disposing the returned scope outdents and writes the closing brace; forgetting to
        // dispose leaves the brace unclosed and the indent one level too deep.
        return new BlockScope(this);
    }

    /// <summary>
    /// 创建命名空间块
    /// </summary>
    /// <param name="ns">命名空间名称</param>
    public IDisposable Namespace(string ns)
    {
        return Block($"namespace {ns}");
    }

    /// <summary>
    /// 创建类块
    /// </summary>
    /// <param name="modifiers">修饰符（如 "public partial"）</param>
    /// <param name="name">类名</param>
    /// <param name="baseTypes">基类型（可选）</param>
    public IDisposable Class(string modifiers, string name, string baseTypes = null)
    {
        // Only null drops the colon; an empty baseTypes string still writes " : " and yields
        // invalid code.
        var header = baseTypes != null
            ? $"{modifiers} class {name} : {baseTypes}"
            : $"{modifiers} class {name}";
        return Block(header);
    }

    /// <summary>
    /// 创建结构体块
    /// </summary>
    /// <param name="modifiers">修饰符（如 "public readonly partial"）</param>
    /// <param name="name">结构体名</param>
    /// <param name="interfaces">实现的接口（可选）</param>
    public IDisposable Struct(string modifiers, string name, string interfaces = null)
    {
        var header = interfaces != null
            ? $"{modifiers} struct {name} : {interfaces}"
            : $"{modifiers} struct {name}";
        return Block(header);
    }

    /// <summary>
    /// 创建接口块
    /// </summary>
    /// <param name="modifiers">修饰符（如 "public partial"）</param>
    /// <param name="name">接口名</param>
    /// <param name="baseInterfaces">基接口（可选）</param>
    public IDisposable Interface(string modifiers, string name, string baseInterfaces = null)
    {
        var header = baseInterfaces != null
            ? $"{modifiers} interface {name} : {baseInterfaces}"
            : $"{modifiers} interface {name}";
        return Block(header);
    }

    /// <summary>
    /// 创建方法块
    /// </summary>
    /// <param name="signature">方法签名</param>
    public IDisposable Method(string signature)
    {
        return Block(signature);
    }

    /// <summary>
    /// 创建属性块
    /// </summary>
    /// <param name="signature">属性签名</param>
    public IDisposable Property(string signature)
    {
        return Block(signature);
    }

    /// <summary>
    /// 创建 if 块
    /// </summary>
    /// <param name="condition">条件表达式</param>
    public IDisposable If(string condition)
    {
        return Block($"if ({condition})");
    }

    /// <summary>
    /// 创建 else 块
    /// </summary>
    public IDisposable Else()
    {
        return Block("else");
    }

    /// <summary>
    /// 创建 else if 块
    /// </summary>
    /// <param name="condition">条件表达式</param>
    public IDisposable ElseIf(string condition)
    {
        return Block($"else if ({condition})");
    }

    /// <summary>
    /// 创建 foreach 块
    /// </summary>
    /// <param name="variable">迭代变量</param>
    /// <param name="collection">集合表达式</param>
    public IDisposable ForEach(string variable, string collection)
    {
        return Block($"foreach (var {variable} in {collection})");
    }

    /// <summary>
    /// 创建 for 块
    /// </summary>
    /// <param name="initialization">初始化表达式</param>
    /// <param name="condition">条件表达式</param>
    /// <param name="increment">增量表达式</param>
    public IDisposable For(string initialization, string condition, string increment)
    {
        return Block($"for ({initialization}; {condition}; {increment})");
    }

    /// <summary>
    /// 创建 switch 块
    /// </summary>
    /// <param name="expression">switch 表达式</param>
    public IDisposable Switch(string expression)
    {
        return Block($"switch ({expression})");
    }

    /// <summary>
    /// 创建 try 块
    /// </summary>
    public IDisposable Try()
    {
        return Block("try");
    }

    /// <summary>
    /// 创建 catch 块
    /// </summary>
    /// <param name="exceptionType">异常类型</param>
    /// <param name="variableName">变量名（可选）</param>
    public IDisposable Catch(string exceptionType, string variableName = null)
    {
        var header = variableName != null
            ? $"catch ({exceptionType} {variableName})"
            : $"catch ({exceptionType})";
        return Block(header);
    }

    /// <summary>
    /// 创建 finally 块
    /// </summary>
    public IDisposable Finally()
    {
        return Block("finally");
    }

    /// <summary>
    /// 创建 using 块
    /// </summary>
    /// <param name="declaration">声明表达式</param>
    public IDisposable Using(string declaration)
    {
        return Block($"using ({declaration})");
    }

    #endregion

    #region Switch Expression 构建器

    /// <summary>
    /// 开始构建 Switch Expression
    /// </summary>
    /// <param name="expression">switch 的目标表达式</param>
    public SwitchExpressionBuilder SwitchExpression(string expression)
    {
        return new SwitchExpressionBuilder(this, expression);
    }

    #endregion

    #region XML 文档注释

    /// <summary>
    /// 添加 XML 文档注释（单行）
    /// </summary>
    /// <param name="tag">标签名（如 "summary"）</param>
    /// <param name="content">内容</param>
    public CodeBuilder XmlComment(string tag, string content)
    {
        AppendLine($"/// <{tag}>{content}</{tag}>");
        return this;
    }

    /// <summary>
    /// 添加多行 XML 文档注释
    /// </summary>
    /// <param name="content">内容</param>
    public CodeBuilder Summary(string content)
    {
        AppendLine("/// <summary>");
        AppendLine($"/// {content}");
        AppendLine("/// </summary>");
        return this;
    }

    /// <summary>
    /// 添加多行 XML 文档注释（多行）
    /// </summary>
    /// <param name="lines">多行内容</param>
    public CodeBuilder Summary(params string[] lines)
    {
        AppendLine("/// <summary>");
        foreach (var line in lines)
        {
            AppendLine($"/// {line}");
        }
        AppendLine("/// </summary>");
        return this;
    }

    #endregion

    #region 特性

    /// <summary>
    /// 添加特性声明
    /// </summary>
    /// <param name="attribute">特性内容</param>
    public CodeBuilder Attribute(string attribute)
    {
        AppendLine($"[{attribute}]");
        return this;
    }

    /// <summary>
    /// 添加 GeneratedCode 特性
    /// </summary>
    /// <param name="tool">工具名称</param>
    /// <param name="version">版本号</param>
    public CodeBuilder GeneratedCodeAttribute(string tool, string version)
    {
        // Tool and version are inserted between quotes without escaping, so a value holding a
        // quote or backslash breaks the emitted attribute.
        return Attribute($"global::System.CodeDom.Compiler.GeneratedCodeAttribute(\"{tool}\", \"{version}\")");
    }

    #endregion

    #region 区域

    /// <summary>
    /// 开始区域
    /// </summary>
    /// <param name="name">区域名称</param>
    public IDisposable Region(string name)
    {
        // The region name is repeated on #endregion by the scope, which C# accepts as trailing
        // text.
        AppendLine($"#region {name}");
        return new RegionScope(this, name);
    }

    #endregion

    #region 预处理指令

    /// <summary>
    /// 添加 Pragma 警告指令
    /// </summary>
    /// <param name="warnings">警告代码</param>
    public CodeBuilder PragmaWarningDisable(params string[] warnings)
    {
        // With no warnings given, this writes a bare disable that turns off all warnings until a
        // matching restore.
        AppendLine($"#pragma warning disable {string.Join(", ", warnings)}");
        return this;
    }

    /// <summary>
    /// 恢复 Pragma 警告
    /// </summary>
    /// <param name="warnings">警告代码</param>
    public CodeBuilder PragmaWarningRestore(params string[] warnings)
    {
        AppendLine($"#pragma warning restore {string.Join(", ", warnings)}");
        return this;
    }

    #endregion

    /// <summary>
    /// 获取生成的代码
    /// </summary>
    public override string ToString()
    {
        return _sb.ToString();
    }

    /// <summary>
    /// Writes the current level's indent at the write position; callers must only call it at the
    /// start of a line.
    /// </summary>
    private void AppendIndent()
    {
        for (int i = 0; i < _indentLevel; i++)
        {
            _sb.Append(_indentString);
        }
    }

    /// <summary>
    /// 块作用域，用于自动管理缩进
    /// </summary>
    private sealed class BlockScope : IDisposable
    {
        private readonly CodeBuilder _builder;

        public BlockScope(CodeBuilder builder)
        {
            _builder = builder;
        }

        /// <summary>
        /// Outdent comes before the brace so the closing brace lines up with its header, not with
        /// the body.
        /// </summary>
        public void Dispose()
        {
            _builder.Outdent();
            _builder.AppendLine("}");
        }
    }

    /// <summary>
    /// 区域作用域
    /// </summary>
    private sealed class RegionScope : IDisposable
    {
        private readonly CodeBuilder _builder;
        private readonly string _name;

        public RegionScope(CodeBuilder builder, string name)
        {
            _builder = builder;
            _name = name;
        }

        /// <summary>
        /// A region does not change indentation, so its body stays at the level of the #region
        /// line.
        /// </summary>
        public void Dispose()
        {
            _builder.AppendLine($"#endregion {_name}");
        }
    }
}
