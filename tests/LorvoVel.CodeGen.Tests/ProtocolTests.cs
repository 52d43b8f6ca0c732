/*
 * Runs ProtocolGenerator over small sources and checks both the generated code and the analyzers'
 * models. The end-to-end test compiles the output, loads it as an assembly and calls the generated
 * classes by reflection. The other tests feed one analyzer through TestCompiler.Analyze and
 * compare the models it returns.
 */
using System.Reflection;
using LorvoVel.CodeGen.Protocol;
using LorvoVel.CodeGen.Protocol.Analyzers;
using LorvoVel.CodeGen.Protocol.Models;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using ProtoBuf.Meta;

namespace LorvoVel.CodeGen.Tests;

public class ProtocolTests
{
    /// <summary>
    /// Prepended to every source so the attributes, ProtoBuf and List/Dictionary resolve without
    /// each sample repeating them.
    /// </summary>
    private const string Usings = "using System.Collections.Generic; using LorvoVel.Protocol.Attributes; using ProtoBuf;\n";

    private static GeneratorDriverRunResult Run(string source, out Compilation output)
    {
        // The sample is compiled as GenSample, which becomes the namespace of the generated
        // classes; output receives the compilation with the generated trees added.
        var driver = CSharpGeneratorDriver.Create(new ProtocolGenerator())
            .RunGeneratorsAndUpdateCompilation(TestCompiler.Compile(Usings + source, "GenSample"), out output, out _);
        return driver.GetRunResult();
    }

    [Fact]
    public void ProtocolGenerator_writes_error_codes_and_proto_config_that_work()
    {
        var result = Run("""
            namespace Game
            {
                [ErrorCodeContainer(Module = "Login")]
                public static class LoginErrors { [ErrorCode("Wrong \"password\"\nTry again", Category = "\"Auth\"")] public const int Wrong = 1001; }
                [ErrorCodeContainer(Module = "Shop")]
                public static class ShopErrors { [ErrorCode("No gold")] public const int NoGold = 2001; }
                [ProtoContract] public enum Rank { Low = 0, High = 1 }
                [ProtoContract] public class Item { [ProtoMember(1)] public string Name { get; set; } = ""; [ProtoMember(2)] public Rank Rank { get; set; } }
                [ProtoContract] public class Bag { [ProtoMember(1)] public int? Size { get; set; } [ProtoMember(2)] public List<Item> Items { get; set; } = new(); }
            }
            """, out var output);

        // Order sorts the file names so the check does not depend on generation order.
        Assert.Equal(new[] { "GeneratedErrorCodes.g.cs", "GeneratedProtoConfig.g.cs" },
            result.GeneratedTrees.Select(t => Path.GetFileName(t.FilePath)).Order());
        Assert.Empty(output.Errors());
        using var image = new MemoryStream();
        // Emitting and loading the image runs the generated code for real, not only its text.
        Assert.True(output.Emit(image).Success);
        var assembly = Assembly.Load(image.ToArray());

        var codes = assembly.GetType("GenSample.GeneratedErrorCodes")!;
        object? Call(string name, params object[] args) => codes.GetMethod(name)!.Invoke(null, args);
        // The quotes and the newline in the description come back unchanged.
        Assert.Equal("Wrong \"password\"\nTry again", Call("GetDescription", 1001));
        Assert.Contains("Category = \"Auth\",", Call("GetInfo", 1001)!.ToString());
        // An unknown code gives a fallback text carrying the number, while GetInfo returns null.
        Assert.Equal("未知错误(9)", Call("GetDescription", 9));
        Assert.Null(Call("GetInfo", 9));
        // A code without Category shows it as empty, and Module comes from its container.
        Assert.Equal("ErrorCodeInfo { Code = 2001, Name = NoGold, Description = No gold, Category = , Module = Shop }", Call("GetInfo", 2001)!.ToString());
        Assert.Equal(2, ((System.Collections.IEnumerable)Call("GetAll")!).Cast<object>().Count());

        var model = (RuntimeTypeModel)assembly.GetType("GenSample.GeneratedProtoConfig")!.GetMethod("GetModel")!.Invoke(null, null)!;
        Type bagType = assembly.GetType("Game.Bag")!, itemType = assembly.GetType("Game.Item")!;
        dynamic bag = Activator.CreateInstance(bagType)!, item = Activator.CreateInstance(itemType)!;
        item.Name = "Sword";
        // The enum type exists only in the loaded assembly, so its value 1 (High) is built with
        // Enum.ToObject.
        item.Rank = (dynamic)Enum.ToObject(assembly.GetType("Game.Rank")!, 1);
        bag.Size = 3;
        bag.Items.Add(item);
        using var stream = new MemoryStream();
        model.Serialize(stream, (object)bag);
        stream.Position = 0;
        dynamic back = model.Deserialize(stream, null, bagType);
        // Size, the nested Item and its enum Rank all survive the round trip through the generated
        // model.
        Assert.Equal(3, (int?)back.Size);
        Assert.Equal("Sword", (string)back.Items[0].Name);
        Assert.Equal("High", back.Items[0].Rank.ToString());
    }

    [Fact]
    public void ProtocolGenerator_writes_nothing_without_codes_or_members()
    {
        // The container has no int constant carrying ErrorCode, and Bare has no ProtoMember, so
        // neither file is generated.
        var result = Run("""
            [ErrorCodeContainer] public class Empty { public const int Plain = 1; [ErrorCode("Text")] public const string Text = "t"; }
            [ProtoContract] public class Bare { public int Id { get; set; } }
            """, out _);
        Assert.Empty(result.GeneratedTrees);
    }

    [Fact]
    public void ProtoContractAnalyzer_maps_members_to_proto_fields()
    {
        var models = TestCompiler.Analyze(Usings + """
            namespace Game
            {
                [ProtoContract(Name = "Colour")] public enum Color { Red, DarkBlue }
                [ProtoContract(Name = "inner_item")] public class Inner { [ProtoMember(1)] public int Id { get; set; } }
                [ProtoContract(Name = "Backpack")]
                public class Bag
                {
                    [ProtoMember(9)] public int? MaybeCount { get; set; }
                    [ProtoMember(2)] public List<string> Tags { get; set; } = new();
                    [ProtoMember(3)] public Dictionary<string, Inner> ItemsById { get; set; } = new();
                    [ProtoMember(4)] public Inner? Main { get; set; }
                    [ProtoMember(5)] public Color Color { get; set; }
                    [ProtoMember(6)] public byte[] RawData { get; set; } = new byte[0];
                    [ProtoMember(7)] public object Unsupported { get; set; } = new();
                    [ProtoMember(8), ProtoIgnore] public int Skipped { get; set; }
                    [ProtoMember(1)] public string? UserId2Name { get; set; }
                    public int NotAMember { get; set; }
                }
            }
            """, ProtoContractAnalyzer.ProtoContractAttributeName, ProtoContractAnalyzer.Analyze);

        var bag = models.Single(m => m.ClassName == "Bag");
        Assert.Equal(("Backpack", "Game", "Game.Bag"), (bag.ProtoName, bag.Namespace, bag.FullTypeName));
        // Fields come out sorted by number, not declaration order, and names are snake_case
        // (UserId2Name gives user_id2_name). Referenced contracts use their contract Name, and
        // byte[] maps to bytes rather than a repeated field. The object member, the ProtoIgnore
        // member and the member without ProtoMember are left out, and int? and nullable references
        // are optional.
        Assert.Equal(new[]
        {
            "1 user_id2_name string optional",
            "2 tags repeated string list:string",
            "3 items_by_id map<string, inner_item>",
            "4 main inner_item optional nested",
            "5 color Colour",
            "6 raw_data bytes",
            "9 maybe_count int32 optional",
        }, bag.Fields.Select(f => $"{f.FieldNumber} {f.ProtoFieldName} {f.ProtoTypeName}"
            + (f.IsNullable ? " optional" : "") + (f.IsList ? " list:" + f.ElementTypeName : "") + (f.IsNestedMessage ? " nested" : "")));
    }

    [Fact]
    public void ProtoEnumAnalyzer_names_and_orders_values()
    {
        var model = Assert.Single(TestCompiler.Analyze(Usings + """
            [ProtoContract(Name = "StatusCode")]
            public enum Status { [ProtoEnum(Name = "STATUS_OK")] Ok = 2, NotFound = 1, [ProtoEnum] HttpError = 0 }
            """, ProtoEnumAnalyzer.ProtoContractAttributeName, ProtoEnumAnalyzer.Analyze));

        // An enum in the global namespace reports an empty namespace, and the contract Name is
        // kept apart from the C# name.
        Assert.Equal(("StatusCode", "Status", ""), (model.ProtoName, model.EnumName, model.Namespace));
        // Values are ordered by number. Names default to upper snake case of the member name; a
        // ProtoEnum with Name overrides it, and one without Name keeps the default.
        Assert.Equal(new[] { "HTTP_ERROR=0", "NOT_FOUND=1", "STATUS_OK=2" }, model.Values.Select(v => $"{v.ProtoName}={v.Value}"));
    }

    [Fact]
    public void ErrorCodeAnalyzer_reads_int_constants_with_their_attribute()
    {
        var container = Assert.Single(TestCompiler.Analyze(Usings + """
            [ErrorCodeContainer(Module = "Bag")]
            public class BagErrors
            {
                [ErrorCode("Full", Category = "Space")] public const int Full = 1;
                [ErrorCode("Static")] public static int NotConst = 2;
                [ErrorCode("Long")] public const long TooBig = 3;
                public const int NoAttribute = 4;
                [ErrorCode("Empty")] public const int Empty = 5;
            }
            """, ErrorCodeAnalyzer.ErrorCodeContainerAttributeName, ErrorCodeAnalyzer.Analyze));

        Assert.Equal(("BagErrors", "", "Bag"), (container.ClassName, container.Namespace, container.Module));
        // Only int constants with ErrorCode are kept: the static non-const field, the long
        // constant and the unattributed constant are dropped, and Empty is expected with Category
        // left unset.
        Assert.Equal(new[]
        {
            new ErrorCodeModel { Code = 1, Name = "Full", Description = "Full", Category = "Space", Module = "Bag" },
            new ErrorCodeModel { Code = 5, Name = "Empty", Description = "Empty", Module = "Bag" },
        }, container.ErrorCodes);
    }
}
