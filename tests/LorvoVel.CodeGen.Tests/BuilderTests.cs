/*
 * Checks the exact text that CodeBuilder, its switch-expression builder and ClassBuilder produce,
 * comparing it against raw string literals. Disposing the scopes returned by Namespace, Class,
 * Region, Method and the control-flow helpers closes each block. The last test also parses its
 * output to show the text is valid C# syntax.
 */
using LorvoVel.CodeGen.Builders;
using Microsoft.CodeAnalysis.CSharp;

namespace LorvoVel.CodeGen.Tests;

public class BuilderTests
{
    /// <summary>
    /// Line endings are normalised so the expected literals match on any platform.
    /// </summary>
    private static string Text(CodeBuilder builder) => builder.ToString().ReplaceLineEndings("\n");

    [Fact]
    public void CodeBuilder_nests_blocks_comments_attributes_regions_and_pragmas()
    {
        var b = new CodeBuilder();
        b.PragmaWarningDisable("CS1591", "CS0168");
        // Each using scope writes the opening brace and indents; its disposal outdents and writes
        // the closing brace, or #endregion with the name for a region.
        using (b.Namespace("Demo"))
        {
            b.Summary("A demo");
            b.Attribute("Serializable");
            // The attribute is written with a global:: qualified type name, so it resolves
            // whatever the generated file imports.
            b.GeneratedCodeAttribute("Gen", "2.0");
            using (b.Class("public sealed", "Foo", "Bar"))
            using (b.Region("Members"))
            {
                b.XmlComment("remarks", "Runs");
                using (b.Method("public void Run(int x)"))
                {
                    using (b.If("x > 0")) b.AppendLine("Go();");
                    using (b.Else()) b.AppendLine("Stop();");
                    // The text is split on both CRLF and LF, and each line is indented at the
                    // current level with its own leading spaces kept. So B() ends up four columns
                    // deeper, and the whitespace-only line becomes empty.
                    using (b.Try()) b.AppendLines("A();\r\n    B();\n   \nC();");
                    using (b.Catch("Exception", "e")) b.AppendLine("throw;");
                    // Summary takes several lines and writes one /// line for each; the builder
                    // writes it even inside a finally block.
                    using (b.Finally()) b.Summary("one", "two");
                }
            }
        }
        b.PragmaWarningRestore("CS1591");
        // Outdenting at level zero is expected to leave the level at zero, so End() starts at the
        // margin.
        b.Outdent().Outdent();
        b.AppendLine("End();");

        Assert.Equal(0, b.IndentLevel);
        Assert.Equal("""
            #pragma warning disable CS1591, CS0168
            namespace Demo
            {
                /// <summary>
                /// A demo
                /// </summary>
                [Serializable]
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Gen", "2.0")]
                public sealed class Foo : Bar
                {
                    #region Members
                    /// <remarks>Runs</remarks>
                    public void Run(int x)
                    {
                        if (x > 0)
                        {
                            Go();
                        }
                        else
                        {
                            Stop();
                        }
                        try
                        {
                            A();
                                B();

                            C();
                        }
                        catch (Exception e)
                        {
                            throw;
                        }
                        finally
                        {
                            /// <summary>
                            /// one
                            /// two
                            /// </summary>
                        }
                    }
                    #endregion Members
                }
            }
            #pragma warning restore CS1591
            End();

            """, Text(b));
    }

    [Fact]
    public void SwitchExpressionBuilder_builds_assignments_nested_forms_and_returns()
    {
        var b = new CodeBuilder();
        // Cases writes one arm per value with the same result, and a comment argument becomes a //
        // line above its arm. Default writes the _ arm, and the Build argument is placed before "
        // = ".
        b.SwitchExpression("kind").Case("1", "\"one\"", "first").Cases(new[] { "2", "3" }, "\"few\"")
            .Default("\"many\"", "rest").Build("var name");
        // In the expected text, the last arm's comma depends on the form: the default arm has none
        // when a semicolon ends the switch, keeps one without the semicolon, and a lone case keeps
        // its comma.
        b.SwitchExpression("kind").Case("1", "a").Default("b").Build(terminateWithSemicolon: false);
        b.SwitchExpression("kind").Case("1", "a").Build();
        // The extra indent shifts the whole return form one level to the right.
        b.Indent();
        b.SwitchExpression("kind").Case("1", "a", "c").Default("b", "d").BuildAsReturn();

        Assert.Equal("""
            var name = kind switch
            {
                // first
                1 => "one",
                2 => "few",
                3 => "few",
                // rest
                _ => "many"
            };
            kind switch
            {
                1 => a,
                _ => b,
            }
            kind switch
            {
                1 => a,
            };
                return kind switch
                {
                    // c
                    1 => a,
                    // d
                    _ => b
                };

            """, Text(b));
    }

    [Fact]
    public void ClassBuilder_renders_a_class_that_parses()
    {
        var b = new CodeBuilder();
        // Extends is called after an Implements, yet the base class is rendered first, and only T
        // gets a where clause since U has no constraint.
        new ClassBuilder("Repo")
            .Summary("Stores items")
            .Attribute("Serializable")
            .Accessibility("internal").Partial().Sealed()
            .Implements("IDisposable").Extends("Base").Implements("IA", "IB")
            .TypeParameter("T", "class").TypeParameter("U")
            .Field("int", "_count", "0").StaticReadonlyField("string", "Tag", "\"x\"", "public")
            .Property("string", "Name", isRequired: true)
            .Property("List<T>", "Items", setterAccessibility: "private", initializer: "new()")
            .ExpressionProperty("int", "Count", "_count")
            .Constructor("int count", cb => cb.AppendLine("_count = count;"), baseCall: "base(count)")
            .Method("public void Add(T item)", "Adds one", cb => { using (cb.If("item != null")) cb.AppendLine("Items.Add(item);"); })
            .ExpressionMethod("public override string ToString()", "Name")
            .RawMember("public void Dispose() { }")
            .Build(b);

        var text = Text(b);
        // Fields, then properties, the constructor and each method are separated by blank lines;
        // bodies given as delegates end with a blank line before their closing brace.
        Assert.Equal("""
            /// <summary>
            /// Stores items
            /// </summary>
            [Serializable]
            internal sealed partial class Repo<T, U> : Base, IDisposable, IA, IB where T : class
            {
                private int _count = 0;
                public static readonly string Tag = "x";

                public required string Name { get; set; }
                public List<T> Items { get; private set; } = new();
                public int Count => _count;

                public Repo(int count) : base(count)
                {
                    _count = count;

                }

                /// <summary>
                /// Adds one
                /// </summary>
                public void Add(T item)
                {
                    if (item != null)
                    {
                        Items.Add(item);
                    }

                }

                public override string ToString() => Name;

                public void Dispose() { }
            }

            """, text);
        // Only syntax is checked: the names used are never bound, so Base or IA need not exist.
        Assert.Empty(CSharpSyntaxTree.ParseText(text).GetDiagnostics());
    }
}
