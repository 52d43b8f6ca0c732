/*
 * Tests the reusable symbol analyzers against one shared sample compilation: attribute reading,
 * type naming and relations, async return kinds, nullability and collection checks, method
 * signatures and modifiers, and field extraction from proto message types. Each test looks up
 * symbols in Sample through TestCompiler helpers and compares the analyzers' results with fixed
 * expectations.
 */
using LorvoVel.CodeGen.Analyzers;
using Microsoft.CodeAnalysis;

namespace LorvoVel.CodeGen.Tests;

public class AnalyzerTests
{
    /// <summary>
    /// Compiled once and shared by every test. It includes a class in the global namespace, a
    /// repeatable attribute with params and Type constructors, async and ref/out/in methods, a
    /// virtual member overridden as sealed, nullable and generic fields, and a message type with
    /// members that must be left out.
    /// </summary>
    private static readonly Compilation Sample = TestCompiler.Compile("""
        using System;
        using System.Collections.Generic;
        using System.Threading.Tasks;

        public class Loose { }

        namespace Demo
        {
            [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
            public class TagAttribute : Attribute
            {
                public TagAttribute(string name, params object[] extra) { }
                public TagAttribute(Type type) { }
                public int Level { get; set; }
                public string[]? Aliases { get; set; }
            }

            public interface IShape { }
            public class Base : IShape { }

            [Tag("circle", 1, "two", Level = 3, Aliases = new[] { "round" })]
            [Tag(typeof(int))]
            public class Circle : Base, IDisposable
            {
                public void Dispose() { }
                public static async Task<int> LoadAsync() { await Task.Yield(); return 0; }
                public static Task<int> Load(ref int a, out string b, in double c, int d = 5) { b = ""; return LoadAsync(); }
                public Task Save(Circle c, IShape s) => Task.CompletedTask;
                public ValueTask Stop() => default;
                public ValueTask<string> Name() => default;
                public void Draw() { }
                public int Area() => 0;
                protected internal virtual void Grow() { }
            }

            public class Square : Circle
            {
                protected internal sealed override void Grow() { }
            }

            public class Holder
            {
                public int? N;
                public string? S;
                public string T = "";
                public List<int> L = new();
                public Dictionary<string, int> D = new();
                public decimal M;
            }

            public class Hello : LorvoVel.Protocol.Codec.IProtoMessage
            {
                public object? Parser => null;
                public object? Descriptor => null;
                public List<string> Names { get; set; } = new();
                public Dictionary<string, int> Scores { get; set; } = new();
                public string Text { get; set; } = "";
                private int Hidden { get; set; }
                public static int Count { get; set; }
            }
        }
        """);

    /// <summary>
    /// Returns the declared type of a Holder field; Single throws if the name matches no member.
    /// </summary>
    private static ITypeSymbol Field(string name) => ((IFieldSymbol)Sample.Type("Demo.Holder").GetMembers(name).Single()).Type;

    [Fact]
    public void AttributeAnalyzer_reads_attributes_and_their_arguments()
    {
        var circle = Sample.Type("Demo.Circle");
        // Guards the sample itself, so a failure here points at the source text rather than at the
        // analyzers.
        Assert.Empty(Sample.Errors());
        Assert.True(AttributeAnalyzer.HasAttribute(circle, "Demo.TagAttribute"));
        Assert.False(AttributeAnalyzer.HasAttribute(circle, "Demo.Missing"));
        // Circle carries Tag twice, which AllowMultiple permits, so both uses are counted.
        Assert.Equal(2, AttributeAnalyzer.GetAttributes(circle, "Demo.TagAttribute").Count());
        Assert.Null(AttributeAnalyzer.GetAttribute(circle, "Demo.Missing"));

        var tag = AttributeAnalyzer.GetAttribute(circle, "Demo.TagAttribute");
        // GetAttribute is expected to return the first use, the string form, so the typeof form is
        // taken from the end of the list.
        var typeTag = AttributeAnalyzer.GetAttributes(circle, "Demo.TagAttribute").Last();
        Assert.Equal("circle", AttributeAnalyzer.GetConstructorArgument<string>(tag, 0));
        // An index past the constructor arguments yields null instead of throwing.
        Assert.Null(AttributeAnalyzer.GetConstructorArgument<string>(tag, 5));
        // The params arguments 1 and "two" arrive as a single array at index 1.
        Assert.Equal(new object[] { 1, "two" }, AttributeAnalyzer.GetConstructorArgumentArray<object>(tag, 1));
        Assert.Empty(AttributeAnalyzer.GetConstructorArgumentArray<object>(tag, 9));
        // Index 0 holds a plain string, not an array, so the array reader gives an empty result,
        // just as it does for the out-of-range index 9.
        Assert.Empty(AttributeAnalyzer.GetConstructorArgumentArray<object>(tag, 0));
        Assert.Equal(3, AttributeAnalyzer.GetNamedArgument<int>(tag, "Level"));
        // A missing named argument falls back to default(int), which is 0.
        Assert.Equal(0, AttributeAnalyzer.GetNamedArgument<int>(tag, "Missing"));
        Assert.Equal(SpecialType.System_Int32, AttributeAnalyzer.GetConstructorArgumentType(typeTag, 0).SpecialType);
        // Only a typeof argument yields a type; the string "circle" gives null, as does an index
        // beyond the arguments.
        Assert.Null(AttributeAnalyzer.GetConstructorArgumentType(tag, 0));
        Assert.Null(AttributeAnalyzer.GetConstructorArgumentType(tag, 4));

        Assert.True(AttributeAnalyzer.TryGetConstructorArgument<string>(tag, 0, out var name));
        Assert.Equal("circle", name);
        Assert.False(AttributeAnalyzer.TryGetConstructorArgument<string>(tag, 7, out _));
        Assert.True(AttributeAnalyzer.TryGetNamedArgument<int>(tag, "Level", out var level));
        Assert.Equal(3, level);
        Assert.False(AttributeAnalyzer.TryGetNamedArgument<int>(tag, "Nope", out _));

        var arguments = AttributeAnalyzer.ToArgumentDictionary(tag);
        Assert.Equal("circle", arguments["arg0"]);
        Assert.Equal(new object[] { 1, "two" }, arguments["arg1"]);
        Assert.Equal(3, arguments["Level"]);
        Assert.Equal(new object[] { "round" }, arguments["Aliases"]);
        // Two positional entries named arg0 and arg1, plus the named Level and Aliases, make four.
        Assert.Equal(4, arguments.Count);
    }

    [Fact]
    public void TypeAnalyzer_names_relations_and_generics()
    {
        var circle = Sample.Type("Demo.Circle");
        Assert.Equal("global::Demo.Circle", TypeAnalyzer.GetFullyQualifiedName(circle));
        Assert.Equal("Circle", TypeAnalyzer.GetShortName(circle));
        Assert.Equal("Demo", TypeAnalyzer.GetNamespace(circle));
        // Loose sits in the global namespace, which is reported as null rather than as an empty
        // string.
        Assert.Null(TypeAnalyzer.GetNamespace(Sample.Type("Loose")));

        Assert.True(TypeAnalyzer.ImplementsInterface(circle, "Demo.IShape"));
        Assert.True(TypeAnalyzer.ImplementsInterface(circle, "System.IDisposable"));
        Assert.False(TypeAnalyzer.ImplementsInterface(Sample.Type("Loose"), "Demo.IShape"));
        Assert.True(TypeAnalyzer.InheritsFrom(circle, "Demo.Base"));
        // InheritsFrom looks only at base types, so a type does not inherit from itself, while
        // IsAssignableTo accepts the type itself, its base and its interfaces.
        Assert.False(TypeAnalyzer.InheritsFrom(circle, "Demo.Circle"));
        Assert.True(TypeAnalyzer.IsAssignableTo(circle, "Demo.Circle"));
        Assert.True(TypeAnalyzer.IsAssignableTo(circle, "Demo.Base"));
        Assert.True(TypeAnalyzer.IsAssignableTo(circle, "Demo.IShape"));
        Assert.False(TypeAnalyzer.IsAssignableTo(circle, "System.String"));

        var map = TypeAnalyzer.ParseGenericType(Field("D"))!.Value;
        // The definition is shown with its open parameter names, and the actual arguments string
        // and int are kept separately.
        Assert.Equal("System.Collections.Generic.Dictionary<TKey, TValue>", map.GenericDefinition);
        Assert.Equal(new[] { "string", "int" }, map.TypeArguments.Select(t => t.ToDisplayString()));
        // A non-generic type gives null.
        Assert.Null(TypeAnalyzer.ParseGenericType(circle));
    }

    /// <summary>
    /// Area returns int, so it is Sync yet still reports int as its result type; void gives no
    /// result type.
    /// </summary>
    [Theory]
    [InlineData("Draw", AsyncKind.Sync, null)]
    [InlineData("Save", AsyncKind.Task, null)]
    [InlineData("Stop", AsyncKind.ValueTask, null)]
    [InlineData("LoadAsync", AsyncKind.TaskOfT, "int")]
    [InlineData("Name", AsyncKind.ValueTaskOfT, "string")]
    [InlineData("Area", AsyncKind.Sync, "int")]
    public void TypeAnalyzer_AnalyzeAsyncType_sorts_return_types(string method, AsyncKind kind, string? result)
    {
        var info = TypeAnalyzer.AnalyzeAsyncType(Sample.Method("Demo.Circle", method).ReturnType);
        Assert.Equal(kind, info.Kind);
        Assert.Equal(result, info.ResultType?.ToDisplayString());
        // IsAsync must be true for each kind other than Sync.
        Assert.Equal(kind != AsyncKind.Sync, info.IsAsync);
    }

    [Fact]
    public void TypeAnalyzer_nullable_collection_and_primitive_checks()
    {
        Assert.True(TypeAnalyzer.IsNullable(Field("N")));
        // string? counts as nullable through its annotation, while the unannotated field T does
        // not.
        Assert.True(TypeAnalyzer.IsNullable(Field("S")));
        Assert.False(TypeAnalyzer.IsNullable(Field("T")));
        Assert.Equal(SpecialType.System_Int32, TypeAnalyzer.GetNullableUnderlyingType(Field("N"))!.SpecialType);
        // An underlying type exists only for Nullable<T>; a nullable reference type gives null.
        Assert.Null(TypeAnalyzer.GetNullableUnderlyingType(Field("S")));

        Assert.True(TypeAnalyzer.IsCollectionType(Field("L")));
        Assert.False(TypeAnalyzer.IsCollectionType(Sample.Type("Demo.Circle")));
        Assert.True(TypeAnalyzer.IsPrimitiveType(Field("T")));
        // string and decimal both count as primitive, while int? does not.
        Assert.True(TypeAnalyzer.IsPrimitiveType(Field("M")));
        Assert.False(TypeAnalyzer.IsPrimitiveType(Field("N")));
    }

    [Fact]
    public void MethodAnalyzer_describes_signatures_parameters_and_modifiers()
    {
        var load = Sample.Method("Demo.Circle", "Load");
        var loadAsync = Sample.Method("Demo.Circle", "LoadAsync");
        var save = Sample.Method("Demo.Circle", "Save");
        var draw = Sample.Method("Demo.Circle", "Draw");
        // The signature drops ref, out and in and the default value of d.
        Assert.Equal("System.Threading.Tasks.Task<int> Load(int a, string b, double c, int d)", MethodAnalyzer.GetSignature(load));
        Assert.Equal("Save(Demo.Circle c, Demo.IShape s)", MethodAnalyzer.GetSignature(save, includeReturnType: false));

        var p = MethodAnalyzer.GetParameters(load);
        Assert.Equal(new[] { "a", "b", "c", "d" }, p.Select(x => x.Name));
        Assert.True(p[0].IsRef && p[1].IsOut && p[2].IsIn);
        Assert.False(p[0].HasDefaultValue);
        Assert.Null(p[0].DefaultValue);
        Assert.True(p[3].HasDefaultValue);
        Assert.Equal(5, p[3].DefaultValue);
        Assert.Equal("double", p[2].TypeName);

        Assert.True(MethodAnalyzer.IsAsyncMethod(loadAsync));
        // Save is not declared async but still counts, because it returns Task.
        Assert.True(MethodAnalyzer.IsAsyncMethod(save));
        Assert.False(MethodAnalyzer.IsAsyncMethod(draw));

        Assert.True(MethodAnalyzer.HasParameterOfType(save, "Demo.Circle"));
        Assert.False(MethodAnalyzer.HasParameterOfType(save, "int"));
        // The index is zero-based: IShape is Save's second parameter.
        Assert.Equal(1, MethodAnalyzer.GetParameterIndexOfType(save, "Demo.IShape"));
        Assert.Null(MethodAnalyzer.GetParameterIndexOfType(save, "int"));
        // Save's Circle parameter is assignable to Base, even though no parameter is declared as
        // Base.
        Assert.True(MethodAnalyzer.HasParameterAssignableTo(save, "Demo.Base"));
        Assert.False(MethodAnalyzer.HasParameterAssignableTo(draw, "Demo.Base"));

        Assert.Equal("public static async", MethodAnalyzer.GetModifiersString(loadAsync));
        Assert.Equal("protected internal virtual", MethodAnalyzer.GetModifiersString(Sample.Method("Demo.Circle", "Grow")));
        // The modifiers come out as override sealed, whatever order the source used.
        Assert.Equal("protected internal override sealed", MethodAnalyzer.GetModifiersString(Sample.Method("Demo.Square", "Grow")));
    }

    [Fact]
    public void ProtobufAnalyzer_extracts_fields_of_proto_messages_only()
    {
        var info = ProtobufAnalyzer.ExtractMessageInfo(Sample.Type("Demo.Hello"))!.Value;
        Assert.Equal(("Hello", "Demo.Hello", "Demo"), (info.Name, info.FullTypeName, info.Namespace));
        // Only the public instance properties Names, Scores and Text are kept, in declaration
        // order; Parser, Descriptor, the private Hidden and the static Count are excluded.
        Assert.Equal(new[] { "Names", "Scores", "Text" }, info.Fields.Select(f => f.Name));

        var names = info.Fields[0];
        Assert.True(names.IsList);
        Assert.False(names.IsDictionary);
        Assert.Equal("string", names.ElementType!.ToDisplayString());

        var scores = info.Fields[1];
        Assert.True(scores.IsDictionary);
        Assert.Equal(("string", "int"), (scores.DictionaryKeyType!.ToDisplayString(), scores.DictionaryValueType!.ToDisplayString()));
        Assert.False(info.Fields[2].IsList || info.Fields[2].IsDictionary);

        // Circle does not implement IProtoMessage, so no message info is produced.
        Assert.Null(ProtobufAnalyzer.ExtractMessageInfo(Sample.Type("Demo.Circle")));
    }
}
