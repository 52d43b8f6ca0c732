using System.Collections.Generic;

namespace LorvoVel.CodeGen.Templates;

/// <summary>
/// 代码模板接口
/// </summary>
public interface ICodeTemplate<in TModel>
{
    /// <summary>
    /// 渲染模板
    /// </summary>
    string Render(TModel model);
}

/// <summary>
/// 模板参数支持
/// </summary>
public interface ICodeTemplate
{
    /// <summary>
    /// Untyped variant for templates driven by named values instead of a model type.
    /// </summary>
    string Render(IDictionary<string, object> parameters);
}
