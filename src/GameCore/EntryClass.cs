/*
 * Starts the program by its argument: "LevelEditor" builds the level editor under a new object
 * with a Res child, and anything else creates the App.
 */
using UnityEngine;
namespace GameCore {
	public class EntryClass {
		public static void Main(string arg) {
			switch (arg) {
			case "LevelEditor":
				var tf = new GameObject("LevelEditor").transform;
				tf.CreateChild<Res>();
				LevelEditors.LevelEditor.Create(tf);
				break;
			default:
				//good time to create the app instance
				var app = GameObjectExtension.CreateChildGameObject<App>(null, null);
				var synCon = new GameSynchronizationContext(0);
				System.Threading.SynchronizationContext.SetSynchronizationContext(synCon);
				// The installed context's Update is run as one of the app's updaters, so work
				// posted to it is processed there.
				Util.AddUpdater(app, "SynchronizationContext", synCon.Update);
				break;
			}
		}
	}
}
