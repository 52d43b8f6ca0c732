namespace LorvoVel.CodeGen.Abstractions;

/// <summary>
/// 代码发射器接口（不依赖 Roslyn）
/// </summary>
public interface ICodeEmitter<in TModel>
{
    /// <summary>
    /// 将模型发射为代码字符串
    /// </summary>
    string Emit(TModel model, GeneratorContext context);
}
