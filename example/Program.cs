/*
 * Looks up error code descriptions and lists every code through the generated GeneratedErrorCodes
 * class. It then builds a LoginReply with a nested Player, writes it with the model from
 * GeneratedProtoConfig, and reads it back from the same stream. The constants and contract types
 * declared here are what the generator reads to produce both generated classes.
 */
using LorvoVel.Protocol.Attributes;
using ProtoBuf;

namespace Example;

[ErrorCodeContainer(Module = "Login")]
public static class LoginErrors
{
    [ErrorCode("Wrong password", Category = "Auth")]
    public const int WrongPassword = 1001;

    [ErrorCode("Account \"locked\"")]
    public const int AccountLocked = 1002;
}

[ErrorCodeContainer(Module = "Shop")]
public static class ShopErrors
{
    [ErrorCode("Not enough gold")]
    public const int NotEnoughGold = 2001;
}

[ProtoContract]
public enum PlayerClass
{
    Warrior = 0,
    Mage = 1,
}

[ProtoContract]
public class Player
{
    [ProtoMember(1)] public string Name { get; set; } = "";
    [ProtoMember(2)] public int? Level { get; set; }
    [ProtoMember(3)] public List<string> Titles { get; set; } = new();
    [ProtoMember(4)] public PlayerClass Class { get; set; }
    [ProtoMember(5)] public Dictionary<string, int> Items { get; set; } = new();
}

[ProtoContract]
public class LoginReply
{
    [ProtoMember(1)] public int Code { get; set; }
    [ProtoMember(2)] public Player? Player { get; set; }
}

public static class Program
{
    public static void Main()
    {
        Console.WriteLine($"1001: {GeneratedErrorCodes.GetDescription(LoginErrors.WrongPassword)}");
        // 9999 is declared in no container, so this prints the fallback text carrying the number
        // rather than a description.
        Console.WriteLine($"9999: {GeneratedErrorCodes.GetDescription(9999)}");
        // Sorting by Code prints 1001, 1002 and then 2001, whatever order GetAll yields.
        foreach (var info in GeneratedErrorCodes.GetAll().OrderBy(i => i.Code))
            Console.WriteLine(info);

        var sent = new LoginReply
        {
            Code = LoginErrors.WrongPassword,
            Player = new Player
            {
                Name = "Ann",
                Level = 7,
                Titles = { "Hero", "Mage" },
                Class = PlayerClass.Mage,
                Items = { ["gold"] = 50, ["potion"] = 3 },
            },
        };
        var model = GeneratedProtoConfig.GetModel();
        using var stream = new MemoryStream();
        model.Serialize(stream, sent);
        // Serialize leaves the position at the end of the data; without rewinding, Deserialize
        // would start there and read nothing.
        stream.Position = 0;
        // Passing null gives no existing object to merge into, so a new LoginReply is built.
        var read = (LoginReply)model.Deserialize(stream, null, typeof(LoginReply));
        var p = read.Player!;
        Console.WriteLine($"Read back {stream.Length} bytes: Code={read.Code}, Name={p.Name}, Level={p.Level}, " +
            $"Titles=[{string.Join(", ", p.Titles)}], Class={p.Class}, " +
            $"Items=[{string.Join(", ", p.Items.Select(kv => $"{kv.Key}={kv.Value}"))}]");
    }
}
