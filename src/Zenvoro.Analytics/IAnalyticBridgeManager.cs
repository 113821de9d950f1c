/*
 * Declares how analytics bridges are found by name, with one lookup that creates the bridge if it
 * is not found.
 */
namespace Zenvoro.Analytics
{
	public interface IAnalyticBridgeManager
	{
		IAnalyticBridge FindBridge(string name);
		IAnalyticBridge GetOrNewBridge(string name);
		
		
		
		
		
		
		
		
		
			
	
	}
}
