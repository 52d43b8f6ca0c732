/*
 * Generates the C# source of a static class that registers protocol enums and messages with
 * protobuf-net's default RuntimeTypeModel. Emit writes the file header, namespace and class into
 * one CodeBuilder, then builds an Initialize method in which EmitEnumConfig runs for each enum
 * before EmitMessageConfig runs for each message. Both helpers write statements that use the
 * generated local `model`, so they must be called while inside that method body. GetModel calls
 * Initialize before returning the default model.
 */
using LorvoVel.CodeGen.Builders;
using LorvoVel.CodeGen.Protocol.Models;
using LorvoVel.CodeGen.Templates;

namespace LorvoVel.CodeGen.Protocol.Emitters;

/// <summary>
/// Protobuf 配置代码发射器
/// </summary>
public static class ProtoConfigEmitter
{
    /// <summary>
    /// 发射 Protobuf 类型配置类
    /// </summary>
    public static string Emit(
        IReadOnlyList<ProtoMessageModel> messages,
        IReadOnlyList<ProtoEnumModel> enums,
        Abstractions.GeneratorContext context)
    {
        var builder = new CodeBuilder(context.IndentString);

        var header = FileHeaderTemplate.Instance.Render(new FileHeaderModel
        {
            GeneratorName = context.GeneratorName,
            GeneratorVersion = context.GeneratorVersion,
            Timestamp = context.EmitTimestamp ? DateTime.Now : null,
            EnableNullable = context.EmitNullableDirective,
            Usings = new[] { "System", "ProtoBuf", "ProtoBuf.Meta" }
        });
        builder.AppendLines(header);

        using (builder.Namespace(context.RootNamespace))
        {
            builder.Summary("编译时生成的 Protobuf 类型配置", "自动配置字段编号，无需手动标记 [ProtoMember]");
            if (context.EmitGeneratedCodeAttribute)
                builder.GeneratedCodeAttribute(context.GeneratorName, context.GeneratorVersion);

            using (builder.Class("public static", "GeneratedProtoConfig"))
            {
                builder.AppendLine("private static bool _initialized;");
                builder.AppendLine("private static readonly object _lock = new();");
                builder.AppendLine();

                builder.Summary("初始化 Protobuf 类型配置", "应在程序启动时调用一次");
                using (builder.Method("public static void Initialize()"))
                {
                    // The generated check outside the lock skips locking once setup is done; the
                    // repeated check inside covers a thread that finished setup while this one
                    // waited.
                    builder.AppendLine("if (_initialized) return;");
                    builder.AppendLine("lock (_lock)");
                    builder.AppendLine("{");
                    // The lock block is written as raw braces, so this Indent must stay paired
                    // with the Outdent before its closing brace.
                    builder.Indent();
                    builder.AppendLine("if (_initialized) return;");
                    builder.AppendLine();

                    builder.AppendLine("var model = RuntimeTypeModel.Default;");
                    builder.AppendLine();

                    // 注册枚举
                    foreach (var enumModel in enums)
                    {
                        EmitEnumConfig(builder, enumModel);
                    }

                    // 注册消息
                    foreach (var message in messages)
                    {
                        EmitMessageConfig(builder, message);
                    }

                    // The flag is set only after every Add statement, so the early-return checks
                    // succeed only once registration has run.
                    builder.AppendLine("_initialized = true;");
                    builder.Outdent();
                    builder.AppendLine("}");
                }

                builder.AppendLine();
                builder.Summary("获取序列化器实例");
                // GetModel is written line by line rather than through builder.Method, so its
                // braces and indentation are balanced by hand.
                builder.AppendLine("public static RuntimeTypeModel GetModel()");
                builder.AppendLine("{");
                builder.Indent();
                builder.AppendLine("Initialize();");
                builder.AppendLine("return RuntimeTypeModel.Default;");
                builder.Outdent();
                builder.AppendLine("}");
            }
        }

        return builder.ToString();
    }

    private static void EmitEnumConfig(CodeBuilder builder, ProtoEnumModel enumModel)
    {
        builder.AppendLine($"// {enumModel.EnumName} (enum)");
        // Passing true lets protobuf-net apply its default behaviour to the enum, so no per-value
        // calls are emitted.
        builder.AppendLine($"model.Add(typeof({enumModel.FullTypeName}), true);");
        builder.AppendLine();
    }

    private static void EmitMessageConfig(CodeBuilder builder, ProtoMessageModel message)
    {
        builder.AppendLine($"// {message.ClassName}");
        // The false argument turns off default member discovery, so only the fields chained below
        // get serialized. A message with no fields ends the statement here.
        builder.AppendLine($"model.Add(typeof({message.FullTypeName}), false){(message.Fields.Length == 0 ? ";" : "")}");
        // Indenting places the chained .Add calls under their model.Add line; the Outdent below
        // restores the level.
        builder.Indent();

        var fieldCount = message.Fields.Length;
        for (int i = 0; i < fieldCount; i++)
        {
            var field = message.Fields[i];
            // Only the last field closes the chain: with fields 1, 2 and 3, the first two lines
            // get no suffix and the third ends with a semicolon.
            var suffix = i == fieldCount - 1 ? ";" : "";
            // Because of nameof, the generated code fails to compile if the property does not
            // exist on the type.
            builder.AppendLine($".Add({field.FieldNumber}, nameof({message.FullTypeName}.{field.PropertyName})){suffix}");
        }

        builder.Outdent();
        builder.AppendLine();
    }
}
