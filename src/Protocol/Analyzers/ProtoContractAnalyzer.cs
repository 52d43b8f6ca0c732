/*
 * Builds a ProtoMessageModel for a type that carries the protobuf-net contract attribute, working
 * from the attribute syntax context of an incremental generator. Analyze walks the type's instance
 * properties, keeps those with a getter and a member attribute and without the ignore attribute,
 * and takes each field number from the member attribute. AnalyzeField maps the property type
 * through AnalyzeType. That method unwraps Nullable<T>, recurses into list elements and dictionary
 * keys and values, maps scalars with GetProtoType, and names nested contracts and enums with
 * GetProtoName. A property whose type cannot be mapped is dropped, and a type left with no fields
 * yields null.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LorvoVel.CodeGen.Analyzers;
using LorvoVel.CodeGen.Models;
using LorvoVel.CodeGen.Protocol.Models;

namespace LorvoVel.CodeGen.Protocol.Analyzers;

public static class ProtoContractAnalyzer
{
    /// <summary>
    /// Full metadata names of the protobuf-net attributes that are looked up on types and
    /// properties.
    /// </summary>
    public const string ProtoContractAttributeName = "ProtoBuf.ProtoContractAttribute";
    public const string ProtoMemberAttributeName = "ProtoBuf.ProtoMemberAttribute";
    public const string ProtoIgnoreAttributeName = "ProtoBuf.ProtoIgnoreAttribute";

    public static ProtoMessageModel? Analyze(GeneratorAttributeSyntaxContext context, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // The cast throws if the target symbol is not a named type.
        var typeSymbol = (INamedTypeSymbol)context.TargetSymbol;
        // Only the first matching attribute is read, and its Name argument overrides the C# type
        // name as the message name.
        var attr = context.Attributes[0];
        var protoName = AttributeAnalyzer.GetNamedArgument<string>(attr, "Name") ?? typeSymbol.Name;

        var fields = new List<ProtoFieldModel>();
        foreach (var member in typeSymbol.GetMembers())
        {
            ct.ThrowIfCancellationRequested();
            if (member is not IPropertySymbol property) continue;
            // Static properties and properties without a getter are never fields.
            if (property.IsStatic || property.GetMethod == null) continue;
            if (AttributeAnalyzer.HasAttribute(property, ProtoIgnoreAttributeName)) continue;

            var memberAttr = AttributeAnalyzer.GetAttribute(property, ProtoMemberAttributeName);
            if (memberAttr == null) continue;

            // The field number is read from the first constructor argument, so [ProtoMember(3)]
            // gives field number 3.
            var fieldNumber = AttributeAnalyzer.GetConstructorArgument<int>(memberAttr, 0);
            // AnalyzeField returns null for an unmappable type, so that property is left out
            // without any error.
            var field = AnalyzeField(property, fieldNumber);
            if (field != null)
                fields.Add(field);
        }

        // With no usable fields, no message model is produced for the type.
        if (fields.Count == 0) return null;

        return new ProtoMessageModel
        {
            Namespace = TypeAnalyzer.GetNamespace(typeSymbol) ?? "",
            ClassName = typeSymbol.Name,
            FullTypeName = typeSymbol.ToDisplayString(),
            ProtoName = protoName,
            Description = null,
            Fields = new EquatableArray<ProtoFieldModel>(fields.OrderBy(f => f.FieldNumber).ToArray()),
        };
    }

    private static ProtoFieldModel? AnalyzeField(IPropertySymbol property, int fieldNumber)
    {
        var propertyType = property.Type;
        var typeInfo = AnalyzeType(propertyType);

        if (typeInfo == null) return null;

        return new ProtoFieldModel
        {
            PropertyName = property.Name,
            ProtoFieldName = ToSnakeCase(property.Name),
            FieldNumber = fieldNumber,
            TypeName = propertyType.ToDisplayString(),
            ProtoTypeName = typeInfo.Value.ProtoType,
            IsNullable = typeInfo.Value.IsNullable,
            IsList = typeInfo.Value.IsList,
            ElementTypeName = typeInfo.Value.ElementType,
            IsNestedMessage = typeInfo.Value.IsNestedMessage,
        };
    }

    /// <summary>
    /// Checks run in a fixed order: Nullable&lt;T&gt; unwrapping, then list, then map, then scalar,
    /// then nested contract, then enum. It returns null when none of them apply.
    /// </summary>
    private static TypeInfo? AnalyzeType(ITypeSymbol type)
    {
        // A reference type annotated with ? counts as nullable, as does a Nullable<T> below.
        var isNullable = type.NullableAnnotation == NullableAnnotation.Annotated;
        var actualType = type;
        if (type is INamedTypeSymbol namedType)
        {
            if (namedType.IsGenericType)
            {
                if (namedType.ConstructedFrom.ToDisplayString() == "System.Nullable<T>")
                {
                    isNullable = true;
                    // For example, int? continues as int with isNullable set.
                    actualType = namedType.TypeArguments[0];
                }
            }

            // The list check runs on the original named type. For example, List<int> becomes
            // "repeated int32".
            if (IsListType(namedType, out var elementTypeSymbol))
            {
                var elementTypeInfoOpt = AnalyzeType(elementTypeSymbol!);
                // If the element type cannot be mapped, the whole field is dropped.
                if (!elementTypeInfoOpt.HasValue) return null;

                // List fields are never flagged as nullable or as nested messages, even when the
                // element is a message. ElementType keeps the C# element name.
                return new TypeInfo(
                    ProtoType: $"repeated {elementTypeInfoOpt.Value.ProtoType}",
                    IsNullable: false,
                    IsList: true,
                    ElementType: elementTypeSymbol!.ToDisplayString(),
                    IsNestedMessage: false);
            }

            // For example, Dictionary<string, int> becomes "map<string, int32>", with no element
            // type recorded.
            if (IsMapType(namedType, out var keyTypeSymbol, out var valueTypeSymbol))
            {
                var keyTypeInfo = AnalyzeType(keyTypeSymbol!);
                var valueTypeInfo = AnalyzeType(valueTypeSymbol!);
                if (!keyTypeInfo.HasValue || !valueTypeInfo.HasValue) return null;

                return new TypeInfo(
                    ProtoType: $"map<{keyTypeInfo.Value.ProtoType}, {valueTypeInfo.Value.ProtoType}>",
                    IsNullable: false,
                    IsList: false,
                    ElementType: null,
                    IsNestedMessage: false);
            }
        }

        // Scalars are matched before the attribute checks, so a string or int never reaches them.
        var protoType = GetProtoType(actualType);
        if (protoType != null)
            return new TypeInfo(protoType, isNullable, false, null, false);

        // Nested messages and enums are named by the proto name they are declared under.
        if (actualType.TypeKind != TypeKind.Enum && AttributeAnalyzer.HasAttribute(actualType, ProtoContractAttributeName))
            return new TypeInfo(GetProtoName(actualType), isNullable, false, null, true);

        // An enum maps whether or not it carries the contract attribute, and it is never flagged
        // as a nested message.
        if (actualType.TypeKind == TypeKind.Enum)
            return new TypeInfo(GetProtoName(actualType), isNullable, false, null, false);

        // Any other type, such as DateTime or a class without the contract attribute, is
        // unmappable.
        return null;
    }

    /// <summary>
    /// The contract attribute's Name, else the type name, as the message and enum analyzers read it.
    /// </summary>
    private static string GetProtoName(ITypeSymbol type)
    {
        var attr = AttributeAnalyzer.GetAttribute(type, ProtoContractAttributeName);
        return (attr != null ? AttributeAnalyzer.GetNamedArgument<string>(attr, "Name") : null) ?? type.Name;
    }

    /// <summary>
    /// Proto has no 8-bit or 16-bit scalars, so byte and ushort widen to uint32, and sbyte and
    /// short widen to int32. Types not listed, such as decimal or char, give null. A byte[] is an
    /// array symbol, not a named type, so it skips the list and map checks and reaches the "bytes"
    /// case here. Other arrays, such as int[], give null.
    /// </summary>
    private static string? GetProtoType(ITypeSymbol type)
    {
        return type.SpecialType switch
        {
            SpecialType.System_Boolean => "bool",
            SpecialType.System_Int32 => "int32",
            SpecialType.System_Int64 => "int64",
            SpecialType.System_UInt32 => "uint32",
            SpecialType.System_UInt64 => "uint64",
            SpecialType.System_Single => "float",
            SpecialType.System_Double => "double",
            SpecialType.System_String => "string",
            SpecialType.System_Byte => "uint32",
            SpecialType.System_SByte => "int32",
            SpecialType.System_Int16 => "int32",
            SpecialType.System_UInt16 => "uint32",
            _ => (type.ToDisplayString() == "byte[]") ? "bytes" : null,
        };
    }

    /// <summary>
    /// The match is on the open generic definition, so List&lt;int&gt; is compared as
    /// "System.Collections.Generic.List&lt;T&gt;". Other collections, such as HashSet&lt;T&gt;, are
    /// not lists here and end up unmappable.
    /// </summary>
    private static bool IsListType(INamedTypeSymbol type, out ITypeSymbol? elementType)
    {
        elementType = null;
        if (!type.IsGenericType || type.TypeArguments.Length != 1) return false;

        var typeName = type.OriginalDefinition.ToDisplayString();
        if (typeName is "System.Collections.Generic.List<T>" or
            "System.Collections.Generic.IList<T>" or
            "System.Collections.Generic.ICollection<T>" or
            "System.Collections.Generic.IEnumerable<T>" or
            "System.Collections.Generic.IReadOnlyList<T>" or
            "System.Collections.Generic.IReadOnlyCollection<T>")
        {
            elementType = type.TypeArguments[0];
            return true;
        }

        return false;
    }

    /// <summary>
    /// The match is on the open generic definition, so only the three dictionary shapes listed are
    /// treated as maps.
    /// </summary>
    private static bool IsMapType(INamedTypeSymbol type, out ITypeSymbol? keyType, out ITypeSymbol? valueType)
    {
        keyType = null;
        valueType = null;
        if (!type.IsGenericType || type.TypeArguments.Length != 2) return false;

        var typeName = type.OriginalDefinition.ToDisplayString();
        if (typeName is "System.Collections.Generic.Dictionary<TKey, TValue>" or
            "System.Collections.Generic.IDictionary<TKey, TValue>" or
            "System.Collections.Generic.IReadOnlyDictionary<TKey, TValue>")
        {
            keyType = type.TypeArguments[0];
            valueType = type.TypeArguments[1];
            return true;
        }

        return false;
    }

    /// <summary>
    /// An underscore is inserted only between a lowercase letter or digit and an uppercase letter,
    /// so Item2Count becomes item2_count. A capital run is not split, so HTTPServer becomes
    /// httpserver.
    /// </summary>
    private static string ToSnakeCase(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;
        return System.Text.RegularExpressions.Regex
            .Replace(name, "([a-z0-9])([A-Z])", "$1_$2")
            .ToLowerInvariant();
    }

    /// <summary>
    /// AnalyzeType returns this as nullable, using null to mean the type has no proto mapping.
    /// </summary>
    private readonly record struct TypeInfo(string ProtoType, bool IsNullable, bool IsList, string? ElementType, bool IsNestedMessage);
}
