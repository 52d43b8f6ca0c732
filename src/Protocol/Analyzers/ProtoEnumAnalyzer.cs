/*
 * Builds a ProtoEnumModel for an enum that carries the contract attribute. The enum takes its
 * proto name from the attribute's Name or from the type name. Each explicitly declared constant
 * field becomes a value, named by its ProtoEnum attribute's Name or, failing that, by its name in
 * upper snake case. Values are sorted numerically, and an enum with no values yields null.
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

public static class ProtoEnumAnalyzer
{
    public const string ProtoContractAttributeName = "ProtoBuf.ProtoContractAttribute";
    public const string ProtoEnumAttributeName = "ProtoBuf.ProtoEnumAttribute";

    public static ProtoEnumModel? Analyze(GeneratorAttributeSyntaxContext context, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var typeSymbol = (INamedTypeSymbol)context.TargetSymbol;
        var attr = context.Attributes[0];
        // Only the first matching attribute is read. Its Name argument, if present, replaces the
        // C# enum name.
        var protoName = AttributeAnalyzer.GetNamedArgument<string>(attr, "Name") ?? typeSymbol.Name;

        var values = new List<ProtoEnumValueModel>();
        foreach (var member in typeSymbol.GetMembers())
        {
            ct.ThrowIfCancellationRequested();
            if (member is not IFieldSymbol field) continue;
            // Only explicit constant fields count as values, and compiler-declared members are
            // skipped.
            if (!field.HasConstantValue || field.IsImplicitlyDeclared) continue;

            // A value outside the int range, such as a uint member of 4294967295, makes
            // Convert.ToInt32 throw OverflowException.
            var fieldValue = Convert.ToInt32(field.ConstantValue);
            var protoAttr = AttributeAnalyzer.GetAttribute(field, ProtoEnumAttributeName);
            var protoValueName = protoAttr != null
                ? AttributeAnalyzer.GetNamedArgument<string>(protoAttr, "Name")
                : null;
            // Without an attribute Name, the field name is converted, so ItemType becomes
            // ITEM_TYPE with no enum-name prefix.
            if (protoValueName == null)
                protoValueName = ToUpperSnakeCase(field.Name);

            values.Add(new ProtoEnumValueModel
            {
                Name = field.Name,
                ProtoName = protoValueName,
                Value = fieldValue,
                Description = null,
            });
        }

        // An enum with no constant fields produces no model.
        if (values.Count == 0) return null;

        return new ProtoEnumModel
        {
            Namespace = TypeAnalyzer.GetNamespace(typeSymbol) ?? "",
            EnumName = typeSymbol.Name,
            FullTypeName = typeSymbol.ToDisplayString(),
            ProtoName = protoName,
            Description = null,
            Values = new EquatableArray<ProtoEnumValueModel>(values.OrderBy(v => v.Value).ToArray()),
        };
    }

    /// <summary>
    /// This uses the same underscore rule as the message field names, but uppercased, so a capital
    /// run stays joined: HPMax becomes HPMAX.
    /// </summary>
    private static string ToUpperSnakeCase(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;
        return System.Text.RegularExpressions.Regex
            .Replace(name, "([a-z0-9])([A-Z])", "$1_$2")
            .ToUpperInvariant();
    }
}
