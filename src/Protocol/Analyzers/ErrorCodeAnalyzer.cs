/*
 * Builds an error-code container model from a class carrying the container attribute, for source
 * generation. It reads the container's Module argument once, then walks the class members and
 * keeps each int constant marked with the error-code attribute as an ErrorCodeModel. It returns
 * null when no such constant exists.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using LorvoVel.CodeGen.Analyzers;
using LorvoVel.CodeGen.Protocol.Models;

namespace LorvoVel.CodeGen.Protocol.Analyzers;

/// <summary>
/// Error code analyzer
/// </summary>
public static class ErrorCodeAnalyzer
{
    /// <summary>
    /// ErrorCodeContainerAttribute full name
    /// </summary>
    public const string ErrorCodeContainerAttributeName = "LorvoVel.Protocol.Attributes.ErrorCodeContainerAttribute";

    /// <summary>
    /// ErrorCodeAttribute full name
    /// </summary>
    public const string ErrorCodeAttributeName = "LorvoVel.Protocol.Attributes.ErrorCodeAttribute";

    /// <summary>
    /// Analyze error code container
    /// </summary>
    /// <param name="context">Generator attribute syntax context</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Error code container model, or null if analysis fails</returns>
    public static ErrorCodeContainerModel? Analyze(GeneratorAttributeSyntaxContext context, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The cast assumes the attribute only ever targets named types; Attributes[0] is taken to
        // be the container attribute that matched.
        var classSymbol = (INamedTypeSymbol)context.TargetSymbol;
        var containerAttribute = context.Attributes[0];

        // Module is read once and copied onto every error code as well as the container.
        var module = AttributeAnalyzer.GetNamedArgument<string>(containerAttribute, "Module");

        var errorCodes = new List<ErrorCodeModel>();

        foreach (var member in classSymbol.GetMembers())
        {
            ct.ThrowIfCancellationRequested();

            // Non-const fields, non-int constants, properties and methods are all skipped here.
            if (member is not IFieldSymbol { IsConst: true, Type.SpecialType: SpecialType.System_Int32 } field)
                continue;

            var attribute = AttributeAnalyzer.GetAttribute(field, ErrorCodeAttributeName);
            if (attribute is null)
                continue;

            // A missing description becomes an empty string, while Category stays null when it is
            // not set.
            var description = AttributeAnalyzer.GetConstructorArgument<string>(attribute, 0) ?? "";
            var category = AttributeAnalyzer.GetNamedArgument<string>(attribute, "Category");

            errorCodes.Add(new ErrorCodeModel
            {
                Code = (int)field.ConstantValue!,
                Name = field.Name,
                Description = description,
                Category = category,
                Module = module
            });
        }

        // A container with no attributed constants yields no model at all, rather than an empty
        // one.
        if (errorCodes.Count == 0)
            return null;

        return new ErrorCodeContainerModel
        {
            ClassName = classSymbol.Name,
            Namespace = TypeAnalyzer.GetNamespace(classSymbol) ?? "",
            Module = module,
            ErrorCodes = errorCodes
        };
    }
}
