/*
 * Builds in-memory compilations for generator tests and runs an attribute-driven analysis step
 * through a real generator driver. Compile supplies the shared reference list, and Type, Method
 * and Errors query the resulting compilation. Analyze wraps the caller's delegate in a private
 * incremental generator, runs it once and returns what it captured.
 */
using System.Collections.Immutable;
using LorvoVel.Protocol.Codec;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace LorvoVel.CodeGen.Tests;

/// <summary>
/// Compiles small C# sources in memory, against this runtime, protobuf-net and the protocol stand-in.
/// </summary>
internal static class TestCompiler
{
    /// <summary>
    /// Built once from the runtime's trusted platform assembly paths plus the protobuf-net and
    /// IProtoMessage assembly locations; Distinct keeps a path already in the platform list from
    /// being referenced twice.
    /// </summary>
    private static readonly MetadataReference[] References =
        ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
        .Append(typeof(ProtoBuf.ProtoContractAttribute).Assembly.Location)
        .Append(typeof(IProtoMessage).Assembly.Location)
        .Distinct()
        .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path))
        .ToArray();

    public static CSharpCompilation Compile(string source, string assemblyName = "Sample") =>
        CSharpCompilation.Create(assemblyName,
            new[] { CSharpSyntaxTree.ParseText(source, new CSharpParseOptions(LanguageVersion.Latest)) },
            References,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Enable));

    public static INamedTypeSymbol Type(this Compilation compilation, string metadataName) =>
        compilation.GetTypeByMetadataName(metadataName) ?? throw new ArgumentException(metadataName);

    /// <summary>
    /// Single throws when the name matches no method or several overloads, so the method name must
    /// be unique on that type.
    /// </summary>
    public static IMethodSymbol Method(this Compilation compilation, string typeName, string methodName) =>
        compilation.Type(typeName).GetMembers(methodName).OfType<IMethodSymbol>().Single();

    public static ImmutableArray<Diagnostic> Errors(this Compilation compilation) =>
        compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToImmutableArray();

    /// <summary>
    /// Runs an analyzer the way the compiler's pipeline hands it a type, and returns its non-null models.
    /// </summary>
    public static List<T> Analyze<T>(string source, string attributeName,
        Func<GeneratorAttributeSyntaxContext, CancellationToken, T?> analyze) where T : class
    {
        var capture = new CaptureGenerator<T>(attributeName, analyze);
        // The driver result is discarded; models are read from the generator instance, which
        // RunGenerators fills.
        CSharpGeneratorDriver.Create(capture).RunGenerators(Compile(source));
        return capture.Models;
    }

    private sealed class CaptureGenerator<T>(string attributeName,
        Func<GeneratorAttributeSyntaxContext, CancellationToken, T?> analyze) : IIncrementalGenerator where T : class
    {
        public List<T> Models { get; } = new();

        /// <summary>
        /// The predicate accepts every node carrying the attribute, so only the analyze delegate
        /// decides, and null results are dropped.
        /// </summary>
        public void Initialize(IncrementalGeneratorInitializationContext context) =>
            context.RegisterSourceOutput(
                context.SyntaxProvider.ForAttributeWithMetadataName(attributeName, (_, _) => true, analyze),
                (_, model) => { if (model != null) Models.Add(model); });
    }
}
