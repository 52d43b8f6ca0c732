/*
 * Renders one namespace block as text: a new CodeBuilder opens the named namespace, the caller's
 * delegate writes its contents, then the builder's text is returned.
 */
#nullable enable

using LorvoVel.CodeGen.Builders;

namespace LorvoVel.CodeGen.Templates;

public sealed class NamespaceTemplate : ICodeTemplate<NamespaceModel>
{
    public static readonly NamespaceTemplate Instance = new();

    private NamespaceTemplate() { }

    public string Render(NamespaceModel model)
    {
        var builder = new CodeBuilder();

        using (builder.Namespace(model.Namespace))
        {
            // Runs inside the using block, so everything the delegate writes falls within the
            // namespace scope.
            model.ContentBuilder(builder);
        }

        return builder.ToString();
    }
}

public sealed class NamespaceModel
{
    public required string Namespace { get; init; }
    public required Action<CodeBuilder> ContentBuilder { get; init; }
}
