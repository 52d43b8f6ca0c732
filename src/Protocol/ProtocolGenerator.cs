/*
 * Registers two independent pipelines with the compiler. One turns classes marked as error code
 * containers into GeneratedErrorCodes.g.cs, and the other turns contract-marked classes and enums
 * into GeneratedProtoConfig.g.cs. Each pipeline drops null analysis results, gathers the rest into
 * one array, and pairs it with the assembly name, which becomes the namespace of the emitted code.
 */
using LorvoVel.CodeGen.Abstractions;
using LorvoVel.CodeGen.Protocol.Analyzers;
using LorvoVel.CodeGen.Protocol.Emitters;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace LorvoVel.CodeGen.Protocol;

/// <summary>
/// 协议增量生成器：编译器调用的入口，把分析器的模型交给发射器
/// </summary>
[Generator]
public sealed class ProtocolGenerator : IIncrementalGenerator
{
    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var assemblyName = context.CompilationProvider.Select(static (compilation, _) => compilation.AssemblyName ?? "");

        // Analyze may return null for a marked class, and those entries are filtered out before
        // Collect so the emitter only sees real models.
        var containers = context.SyntaxProvider
            .ForAttributeWithMetadataName(ErrorCodeAnalyzer.ErrorCodeContainerAttributeName,
                static (node, _) => node is ClassDeclarationSyntax, ErrorCodeAnalyzer.Analyze)
            .Where(static model => model is not null)
            .Collect();

        context.RegisterSourceOutput(containers.Combine(assemblyName), static (spc, source) =>
        {
            if (source.Left.Length > 0)
                spc.AddSource("GeneratedErrorCodes.g.cs", ErrorCodeEmitter.EmitCSharp(source.Left, CreateContext(source.Right)));
        });

        // Enums and other types carry the same contract attribute, so each kind is picked by its syntax.
        var messages = context.SyntaxProvider
            .ForAttributeWithMetadataName(ProtoContractAnalyzer.ProtoContractAttributeName,
                static (node, _) => node is TypeDeclarationSyntax, ProtoContractAnalyzer.Analyze)
            .Where(static model => model is not null)
            .Collect();

        // In Roslyn an enum declaration is a BaseTypeDeclarationSyntax but not a
        // TypeDeclarationSyntax, so a contract-marked enum reaches only this analyzer and never
        // the message one.
        var enums = context.SyntaxProvider
            .ForAttributeWithMetadataName(ProtoEnumAnalyzer.ProtoContractAttributeName,
                static (node, _) => node is EnumDeclarationSyntax, ProtoEnumAnalyzer.Analyze)
            .Where(static model => model is not null)
            .Collect();

        context.RegisterSourceOutput(messages.Combine(enums).Combine(assemblyName), static (spc, source) =>
        {
            var ((messageModels, enumModels), name) = source;
            // An enum-only project still gets a config file; output is skipped only when both
            // lists are empty.
            if (messageModels.Length + enumModels.Length > 0)
                spc.AddSource("GeneratedProtoConfig.g.cs", ProtoConfigEmitter.Emit(messageModels, enumModels, CreateContext(name)));
        });
    }

    private static GeneratorContext CreateContext(string assemblyName) => new()
    {
        RootNamespace = assemblyName,
        AssemblyName = assemblyName,
    };
}
