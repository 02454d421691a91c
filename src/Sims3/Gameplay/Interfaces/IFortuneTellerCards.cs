/*
 * Declares a persistable game-object contract that adds one callback, which receives an
 * interaction instance.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFortuneTellerCards : ISetObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{		
		void OnFortuneTold(Interactions.InteractionInstance ii);			
	}
}
