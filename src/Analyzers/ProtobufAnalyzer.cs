/*
 * Reads a Roslyn type symbol and, if it implements the configured message interface, builds a
 * ProtoMessageInfo describing its public instance properties. ExtractMessageInfo runs the
 * interface check first, then passes each remaining property to AnalyzeProtoField.
 * AnalyzeProtoField classifies the property as a list, a dictionary or a plain value using
 * display-string prefix tests, and takes element, key and value types from the generic arguments.
 * Parser expressions are plain strings built from the type's display name.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorvoVel.CodeGen.Analyzers;

/// <summary>
/// Analyzes a type to determine if it implements IProtoMessage and extracts its fields.
/// </summary>
public static class ProtobufAnalyzer
{
    /// <summary>
    /// Compared by exact display string against every interface the type implements, including
    /// inherited ones, so it must match Roslyn's default display form.
    /// </summary>
    public const string IProtoMessageInterface = "LorvoVel.Protocol.Codec.IProtoMessage";

    /// <summary>
    /// Checks if the type implements IProtoMessage.
    /// </summary>
    public static bool IsProtobufMessage(ITypeSymbol type)
    {
        return TypeAnalyzer.ImplementsInterface(type, IProtoMessageInterface);
    }

    /// <summary>
    /// Gets the Parser expression for a protobuf message type.
    /// E.g., "Pb.HelloReq.Parser"
    /// </summary>
    public static string GetParserExpression(ITypeSymbol messageType)
    {
        // Appends .Parser to the display name; a type shown as Pb.HelloReq yields
        // Pb.HelloReq.Parser.
        return $"{messageType.ToDisplayString()}.Parser";
    }

    /// <summary>
    /// Gets the fully qualified Parser expression.
    /// </summary>
    public static string GetGlobalParserExpression(ITypeSymbol messageType)
    {
        // The global:: prefix makes generated code resolve the name from the root namespace, so an
        // enclosing namespace or type with a clashing name cannot capture it.
        return $"global::{messageType.ToDisplayString()}.Parser";
    }

    /// <summary>
    /// Extracts protobuf message information.
    /// </summary>
    public static ProtoMessageInfo? ExtractMessageInfo(ITypeSymbol type)
    {
        // Non-message types return null, so callers can skip them with a single null check.
        if (!IsProtobufMessage(type))
            return null;

        var fields = new List<ProtoFieldInfo>();

        // Get all public instance properties
        var properties = type.GetMembers()
            .OfType<IPropertySymbol>()
            .Where(p => p.DeclaredAccessibility == Accessibility.Public && !p.IsStatic);

        // GetMembers returns only members declared on this type itself, so public properties
        // inherited from a base class are not collected.
        foreach (var property in properties)
        {
            // Skip internal properties like Parser, Descriptor
            if (property.Name is "Parser" or "Descriptor" or "DefaultInstance")
                continue;

            var fieldInfo = AnalyzeProtoField(property);
            if (fieldInfo.HasValue)
            {
                fields.Add(fieldInfo.Value);
            }
        }

        // Namespace is null when the type sits in the global namespace.
        return new ProtoMessageInfo(
            Name: type.Name,
            FullTypeName: type.ToDisplayString(),
            Namespace: TypeAnalyzer.GetNamespace(type),
            Fields: fields.ToArray());
    }

    /// <summary>
    /// Only the branch that matches fills its type slots and the others stay null; for example,
    /// Dictionary&lt;string, int&gt; gives key string, value int and ElementType null.
    /// </summary>
    private static ProtoFieldInfo? AnalyzeProtoField(IPropertySymbol property)
    {
        var typeName = property.Type.ToDisplayString();
        var isList = IsListType(property.Type);
        var isDict = IsDictionaryType(property.Type);

        ITypeSymbol? elementType = null;
        ITypeSymbol? dictKeyType = null;
        ITypeSymbol? dictValueType = null;

        if (isList)
        {
            elementType = GetListElementType(property.Type);
        }
        else if (isDict)
        {
            (dictKeyType, dictValueType) = GetDictionaryKeyValueTypes(property.Type);
        }

        return new ProtoFieldInfo(
            Name: property.Name,
            TypeSymbol: property.Type,
            TypeName: typeName,
            IsList: isList,
            IsDictionary: isDict,
            ElementType: elementType,
            DictionaryKeyType: dictKeyType,
            DictionaryValueType: dictValueType);
    }

    /// <summary>
    /// Matches by display-string prefix, so List&lt;T&gt;, IList&lt;T&gt; and IEnumerable&lt;T&gt;
    /// count, while arrays and other collection types do not.
    /// </summary>
    public static bool IsListType(ITypeSymbol type)
    {
        var displayString = type.ToDisplayString();
        return displayString.StartsWith("System.Collections.Generic.List<") ||
               displayString.StartsWith("System.Collections.Generic.IList<") ||
               displayString.StartsWith("System.Collections.Generic.IEnumerable<");
    }

    /// <summary>
    /// Only Dictionary&lt;,&gt; and IDictionary&lt;,&gt; match, again by display-string prefix.
    /// </summary>
    public static bool IsDictionaryType(ITypeSymbol type)
    {
        var displayString = type.ToDisplayString();
        return displayString.StartsWith("System.Collections.Generic.Dictionary<") ||
               displayString.StartsWith("System.Collections.Generic.IDictionary<");
    }

    /// <summary>
    /// Returns the first generic argument, or null for a non-generic type; List&lt;int&gt; gives
    /// int.
    /// </summary>
    public static ITypeSymbol? GetListElementType(ITypeSymbol type)
    {
        var parsed = TypeAnalyzer.ParseGenericType(type);
        if (parsed is null)
            return null;
        return parsed.Value.TypeArguments.FirstOrDefault();
    }

    public static (ITypeSymbol? Key, ITypeSymbol? Value) GetDictionaryKeyValueTypes(ITypeSymbol type)
    {
        var parsed = TypeAnalyzer.ParseGenericType(type);
        if (parsed is null)
            return (null, null);

        var args = parsed.Value.TypeArguments;
        // A generic type with fewer than two arguments yields (null, null) rather than a partial
        // pair.
        if (args.Length >= 2)
            return (args[0], args[1]);

        return (null, null);
    }
}

/// <summary>
/// Information about a protobuf message type.
/// </summary>
public readonly record struct ProtoMessageInfo(
    string Name,
    string FullTypeName,
    string? Namespace,
    ProtoFieldInfo[] Fields)
{
}

/// <summary>
/// Information about a protobuf message field.
/// </summary>
public readonly record struct ProtoFieldInfo(
    string Name,
    ITypeSymbol TypeSymbol,
    string TypeName,
    bool IsList,
    bool IsDictionary,
    ITypeSymbol? ElementType,
    ITypeSymbol? DictionaryKeyType,
    ITypeSymbol? DictionaryValueType)
{
}
