using System.Collections.Generic;
using BridaRio;

/// <summary>
/// Something that keeps the targets it last acted on.
/// </summary>
public interface IHasTargets
{
	List<IConditional> GetTargets();
}
