/*
 * Static helpers for the whole game: shortcuts to the running app, game, scene and player, plus
 * extension methods on Unity components for layers, sorting, updaters, per-object metadata, UI
 * binding, rich-text tags and creating objects from resources. Animation helpers gather every
 * supported animator under a component into a cached AnimatorCollector, then await the longest
 * matching clip through the Wait helpers, which poll once per yield and cancel when the scene
 * component is gone. Effects are not spawned at once: ShowEffect queues a spawn action in
 * EffectDelayManager, which runs it in a later LateUpdate unless DelayUpcomingEffects added time
 * to it, and muteEffects drops effects at call time. Screen capture and blur, physics queries over
 * a shared ten-slot collider buffer, audio calls and the RichFormat template expander make up the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Threading.Tasks;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

using System.Text.RegularExpressions;
using Newtonsoft.Json.Utilities;

namespace GameCore {
	public static class Util {

        public static void AnalyticsTrackEvent(){
        }
        
		/// <summary>
		/// Singleton shortcuts. app, game, stageScene and player read each type's main directly,
		/// while the others go through it with ?. and give null instead of throwing when an owner
		/// along the way is null.
		/// </summary>
		public static App app { get { return App.main; } }
		public static Game game { get { return Game.main; } }
		public static AppArchive appArchive { get { return app?.archive; } }
		public static GameArchive gameArchive { get { return game?.archive; } }
		public static StageScene stageScene { get { return StageScene.main; } }
		public static SceneEnvironment sceneEnv { get { return app?.currentScene?.component?.env; } }
		public static Player player { get { return Player.main; } }
		public static Character playerCha { get { return player?.character; } }

		/// <summary>
		/// GetComponentsInChildren includes obj's own Transform but, with its default arguments,
		/// skips inactive children, so those keep their old layer.
		/// </summary>
		public static void SetChildrenLayer( this Component obj, int layer ) {
			if ( obj == null ) return ;
			obj.GetComponentsInChildren<Transform>().Foreach( x => x.gameObject.layer = layer );
		}

		/// <summary>
		/// An argument left null leaves that renderer setting untouched: passing only sortingOrder
		/// 5 sets order 5 on every active child renderer and keeps each one's sorting layer.
		/// </summary>
		public static void SetChildrenSorting( this Component obj, string sortingLayerName = null, int? sortingOrder = null ) {
			if ( obj == null ) return ;

			obj.GetComponentsInChildren<Renderer>().Foreach( x => {
				if ( sortingLayerName != null ) x.sortingLayerName = sortingLayerName;
				if ( sortingOrder .HasValue ) x.sortingOrder = sortingOrder.Value;
			});
		}

		/// <summary>
		/// Set only inside DoActionWithoutEffects; ShowEffect reads it at call time, before the
		/// spawn is queued.
		/// </summary>
		private static bool muteEffects;

		/// <summary>
		/// Because of the Conditional attribute, calls are removed from builds without DEBUG, and
		/// their arguments are then not evaluated. A null params array, as from Log(null), is
		/// logged as the text null. The arguments are joined with tabs, and the first Unity object
		/// among them is passed as context so the console can point at it.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Log( params object [] args ) {
			if ( args == null ) args = new object [] { "null" };

			var str = args
				.Select( ToLogString )
				.JoinStrings("\t") ;

			var unityObj = args.FirstOrDefault( x => x is UnityEngine.Object ) as UnityEngine.Object ;
			UnityEngine.Debug.Log( str, unityObj );
		}

		private static string ToLogString( object obj ){
			// Strings are tested before IEnumerable because a string is itself a sequence of chars
			// and would otherwise be printed one char per line.
			if ( obj is string ) return (string)obj;
			var ie = obj as System.Collections.IEnumerable ;
			// A collection prints its own ToString, then each element on its own line, with null
			// elements shown as null, and then a closing newline.
			if ( ie != null ) return
				obj.ToString() +
				"\n" +
				ie.Cast<object>().Select( x => x == null ? "null" : x.ToString() ).JoinStrings("\n") +
				"\n"
				;
			return obj == null ? "null" : obj.ToString() ;
		}

		/// <summary>
		/// Assigns v and calls onChanged with the previous value only when
		/// EqualityComparer&lt;T&gt;.Default finds the two different. An equal value leaves field
		/// alone and fires nothing. The field's value is returned in both cases.
		/// </summary>
		public static T ChangeValue<T>( ref T field, T v, TELVIRIXEvent<T> onChanged ) {
			if ( EqualityComparer<T>.Default.Equals( field, v ) == false ) {
				var old = field;
				field = v;
				onChanged?.Invoke( old );
			}
			return field;
		}

		/// <summary>
		/// Looks for the child named Model, the name CreateChildCharacterModel gives every model it
		/// creates.
		/// </summary>
		public static Transform GetModel( this Component target ) {
			return target.FindChild("Model");
		}

		public static void LoadScene<T>() where T:GameScene {
			game.LoadScene<T>();
		}
        
		/// <summary>
		/// p is checked before every yield, so a predicate that is already true returns without
		/// yielding at all. The scene component is read once at the start, and when that captured
		/// reference compares equal to null the loop throws TaskCanceledException, which also ends
		/// Wait, UpdateForSeconds and the animation awaits. action, when given, runs once per pass
		/// before each yield.
		/// </summary>
		public static async Task WaitUntil( Func<bool> p, Action action = null ) {
			var c = app.currentScene.component;
			while ( !p() ) {
				if ( c == null ) throw new System.Threading.Tasks.TaskCanceledException();
				action?.Invoke();
				await Task.Yield();
			}
		}

		
		/// <summary>
		/// Measured in scaled Time.time. Wait(0) returns at once because Time.time &gt;= endTime
		/// already holds on the first check. Wait(1.5) started at time 10 resumes on the first pass
		/// where Time.time reaches 11.5.
		/// </summary>
		public static async Task Wait( float v ){
			var endTime = Time.time + v ;
			await WaitUntil( ()=> Time.time >= endTime );
		}

		public static async Task WaitOneFrame(){
			await Task.Yield();
		}

		/// <summary>
		/// The strict &gt; means that even sec 0 runs action on at least one pass and yields once
		/// before ending, because Time.time equals endTime on the first check.
		/// </summary>
		public static async Task UpdateForSeconds( float sec, Action action ){
			var endTime = Time.time + sec ;
			await WaitUntil( ()=> Time.time > endTime, action );
		}

		public static void SetPosition ( this Component self, Position pos ) {
			self.transform.position = pos ; 
		}
		
		/// <summary>
		/// Transform.SetParent keeps the world position by default, so the local position, rotation
		/// and scale are recomputed against the new parent.
		/// </summary>
		public static void SetParent ( this Component self, Component parent ) {
			self.transform.SetParent( parent.transform ) ; 
		}

		/// <summary>
		/// Null when Res.Cards has no card with this id, because of the ?. on the lookup.
		/// </summary>
		public static string GetCardDisplayName( string cardId ) {
			return Res.Cards.Get(cardId)?.displayName;
		}

		/// <summary>
		/// A null display name stays null and does not become an empty yellow tag.
		/// </summary>
		public static string GetCardDisplayNameWithYellowTag( string cardId ) {
			return GetCardDisplayName(cardId)?.AddRichTagYellow();
		}

		public static SceneInfo GetScene( string id ) {
			return Res.GetScene( id );
		}
		
		/// <summary>
		/// Reads the trailing digits: "Lv12" gives 12. With no trailing digits, the default value is returned.
		/// </summary>
		public static int GetPostfixNumber( string str, int defaultValue = 0 ) {
			// The pattern always matches, at worst with an empty group at the end of the string. A
			// name without trailing digits, such as Lv, therefore reaches TryParse as an empty
			// string and falls back to the default. Digits too long for an int also fail to parse
			// and give the default.
			var suffix = Regex.Match( str, @"([0-9]*)$" ).Groups[1] .ToString();
			var number = defaultValue ;
			if ( !int.TryParse( suffix, out number ) ) number = defaultValue ;
			return number ;
		}

		/// <summary>
		/// Every leading v is trimmed, so v1.2.3 parses as 1.2.3. A null code, or one that
		/// Version.TryParse rejects, leaves version null, and that null is returned.
		/// </summary>
		public static Version TryParseVersion( string versionCode ) {
			versionCode = versionCode?.TrimStart('v');
			Version.TryParse( versionCode, out var version );
			return version ;
		}
		
		public static Version RemoveRevision( this Version v ) {
			return v.Build >= 0
			? new Version( v.Major, v.Minor, v.Build )
			: new Version( v.Major, v.Minor )
			;
		}

		/// <summary>
		/// Playback through the shared PlayAnim with logError false.
		/// </summary>
		public static async Task TryPlaybackAnim( this Component self, string animName ) {
			await PlayAnim( self, animName, true, false );
		}

		/// <summary>
		/// Playback through the shared PlayAnim with logError true.
		/// </summary>
		public static async Task PlaybackAnim( this Component self, string animName ) {
			await PlayAnim( self, animName, true, true );
		}

		/// <summary>
		/// Plays the names one after another, and each one is awaited for its longest clip before
		/// the next starts; this variant never logs.
		/// </summary>
		public static async Task TryPlayAnimQueue( this Component self, params string [] animNames ) {
			foreach( var animName in animNames) await self.TryPlayAnim(animName);
		}

		/// <summary>
		/// Same order as TryPlayAnimQueue, but each step goes through the logging PlayAnim.
		/// </summary>
		public static async Task PlayAnimQueue( this Component self, params string [] animNames ) {
			foreach( var animName in animNames) await self.PlayAnim(animName);
		}
		
		/// <summary>
		/// This is async void, so callers can neither await nor observe it. After delay seconds it
		/// starts the animation and does not wait for it to end.
		/// </summary>
		public static async void PlayAnimDelayed( this Component self, string animName, float delay ) {
			await Util.Wait( delay );
			self.PlayAnim( animName );
		}

		/// <summary>
		/// Starts the animation and discards the returned task, so the call returns before the clip
		/// ends.
		/// </summary>
		public static void PlayAnimNoWait( this Component self, string animName ) {
			PlayAnim( self, animName );
		}

		public static async Task TryPlayAnim( this Component self, string animName ) {
			await PlayAnim( self, animName, false, false );
		}

		public static async Task PlayAnim( this Component self, string animName ) {
			await PlayAnim( self, animName, false, true );
		}

		/// <summary>
		/// Tells every animator handler cached under self to play or play back the name, then waits
		/// for the longest clip. Handlers with a null component are skipped. getDuration gives 0
		/// for a missing clip, so duration stays -1, and the error path runs, only when no
		/// transform carries any of the four animator kinds. A component without the clip gives 0,
		/// and the wait then ends at once. Example: clips of 0.4 and 0.9 seconds make the await
		/// last 0.9 seconds.
		/// </summary>
		private static async Task PlayAnim( this Component self, string animName, bool isPlayback, bool logError ) {
			if ( self == null ) return ;

			// The collector is added to self on first use and keeps its list afterwards, so later
			// calls reuse the same handlers.
			var handler = self.GetOrAddComponent<AnimatorCollector>();
			handler.TryCache();

			var duration = -1f;
			foreach ( var c in handler.anims ) {
				if ( c.component != null ) {
					duration = Mathf.Max( c.getDuration(animName), duration );
					if( isPlayback ) c.playback(animName);
					else c.play(animName);
				}
			}

			if ( duration == -1 ) {
				if( logError ) Debug.LogErrorFormat($"No clip named:'{animName}' in '{self}'");
				return ;
			}
			await Util.Wait( duration );
		}
		
		/// <summary>
		/// The handler list is built once, on first use, and stays cached. Animators added to
		/// children later are picked up only by Recache, which builds the list again.
		/// </summary>
		public class AnimatorCollector : MonoBehaviour {
			/// <summary>
			/// Four entries for each active transform under the collector, itself included, one per
			/// supported animator kind; the component is null where that kind is absent.
			/// </summary>
			public List<AnimatorHandler> anims;
			public void Recache(){
				anims = GetAnimatorHandlers(this).ToList() ;
			}
			/// <summary>
			/// An existing list is kept even when it is empty; only a null list triggers a scan.
			/// </summary>
			public void TryCache(){
				anims = anims ?? GetAnimatorHandlers(this).ToList() ;
			}
			/// <summary>
			/// Walks every active transform under target, itself included, and yields the handlers
			/// of each one lazily; ToList in the callers forces the walk.
			/// </summary>
			private static IEnumerable<AnimatorHandler> GetAnimatorHandlers(Component target) {
				foreach ( var c in target.transform.GetComponentsInChildren<Transform>() ) {
					foreach ( var v in _GetAnimatorHandlers( c ) ) yield return v ;
				}
			}

			/// <summary>
			/// Yields handlers for SpriteAnimator, TELVIRIXAnimator, Animation and Animator, in
			/// that order. Before each one, target is tested with the Unity truthiness check, so a
			/// destroyed target yields none of the later handlers.
			/// </summary>
			private static IEnumerable<AnimatorHandler> _GetAnimatorHandlers(Component target) {
				if ( target ) {
					yield return CreateAnimatorHandler( 
						target.GetComponent<SpriteAnimator>(),
						( c, animId) => c.Play(animId),
						( c, animId) => c.Playback(animId),
						( c, animId) => c.FindAnimation(animId),
						( clip ) => clip.duration
					);
				}
				
				if ( target ) {
					yield return CreateAnimatorHandler( 
						target.GetComponent<TELVIRIXAnimator>(), 
						( c, animId) => c.Play(animId),
						( c, animId) => c.Playback(animId),
						( c, animId) => c.GetClip(animId),
						( clip ) => clip.duration
					);
				}
				
				// Animation has no separate playback, so both delegates call Play. The clip length
				// gives the duration.
				if ( target ) {
					yield return CreateAnimatorHandler(
						target.GetComponent<Animation>(), 
						( c, animId) => c.Play(animId),
						( c, animId) => c.Play(animId),
						( c, animId) => c.GetClip(animId),
						( clip ) => clip.length
					);
				}
				
				// Playback calls Play with layer 0 and normalized time 0, which restarts the state
				// from its beginning. The duration is found among the controller's clips by clip
				// name, and a missing controller gives a null clip, which counts as 0.
				if ( target ) {
					yield return CreateAnimatorHandler(
						target.GetComponent<Animator>(), 
						( c, animId) => c.Play(animId),
						( c, animId) => c.Play(animId, 0, 0),
						( c, animId) => c.runtimeAnimatorController?.animationClips.Find( x => x.name == animId ), 
						( clip ) => clip.length
					);
				}
			}

			/// <summary>
			/// Binds comp into three closures so that AnimatorHandler treats every animator kind
			/// the same way. getDuration maps a null clip to 0, which is why PlayAnim's -1 marker
			/// survives only when no component is present.
			/// </summary>
			private static AnimatorHandler CreateAnimatorHandler<T, TClip>( 
				T comp, 
				Action<T, string> play, 
				Action<T, string> playback, 
				Func<T, string, TClip> getClip, 
				Func<TClip, float> getDuration
			) where T:Component {
				return new AnimatorHandler(){
					component = comp,
					play = ( animId ) => play( comp, animId ),
					playback = ( animId ) => playback( comp, animId ),
					getDuration = ( animId ) => {
						var clip = getClip( comp, animId );
						return clip == null ? 0 : getDuration( clip );
					},
				};
			}
			/// <summary>
			/// component holds the raw GetComponent result and may be null; PlayAnim checks it
			/// before calling any delegate.
			/// </summary>
			public struct AnimatorHandler {
				public Component component ;
				public Action<string> play ;
				public Action<string> playback ;
				public Func<string, float> getDuration ;
			}
		}
		
		/// <summary>
		/// Property ids are looked up once, when the class initializes, instead of by name on every
		/// SetFloat.
		/// </summary>
		private static int shaderPropertyId_Size = Shader.PropertyToID("_Size");
		private static int shaderPropertyId_MainTex = Shader.PropertyToID("_MainTex");
		/// <summary>
		/// Shared by OverlapSphere and CheckWalkable. It has ten slots, so OverlapSphereNonAlloc
		/// stores at most ten hits and any further colliders in range are not seen.
		/// </summary>
		private static Collider[] colliderBuffer = new Collider[10];
		/// <summary>
		/// Matches {…} placeholders. Group 1 is the whole inner text, group 2 the part before the
		/// first colon and group 3 the rest; RichFormat reads only groups 0 and 1.
		/// </summary>
		private static Regex richFormatRegex = new Regex(@"{(([^}:]*):?([^}]*))}", RegexOptions.Compiled);

		/// <summary>
		/// Takes a temporary texture with a 24-bit depth buffer and fills it with black. It then
		/// blits the world camera into it, followed by the UI camera. The caller receives this
		/// temporary texture and is responsible for handing it back with
		/// RenderTexture.ReleaseTemporary.
		/// </summary>
		private static RenderTexture CaptureScreenRT(int width, int height){
			var rt = RenderTexture.GetTemporary( width, height, 24, UnityEngine.RenderTextureFormat.Default );
			rt.filterMode = FilterMode.Bilinear ;
			rt.FillColor( Color.black );
			GetWorldCamera().BlitTo( rt );
			GetUICamera().BlitTo( rt );
			return rt ;
		}

		/// <summary>
		/// amount sets all three blur settings through Mathf.Lerp, which clamps to 0..1, and the
		/// results are cast to int. Example: amount 1 gives downsample 4, two iterations and size
		/// 1, so a 1920 by 1080 screen is captured at 120 by 67. Amount 0.5 gives downsample 2, one
		/// iteration and 480 by 270. Amount 0 gives a full-size capture with no blur pass.
		/// </summary>
		public static RenderTexture CreateBlurredTexFromScreen( float amount = 1 ) {
			var downsample = (int)Mathf.Lerp( 0, 4, amount );
			var iterations = (int)Mathf.Lerp( 0, 2, amount );
			var size = Mathf.Lerp( 0, 1, amount );
			var width = Screen.width >> downsample;
			var height = Screen.height >> downsample;

			var rt = CaptureScreenRT(width, height);
			BlurTex( rt, size, iterations );
			return rt ;
		}

		/// <summary>
		/// Ping-pongs through one temporary of the same size. Each pass blurs rt into tmp with the
		/// Blur material, then copies tmp back unchanged, so rt ends up holding the result;
		/// iterations 0 leaves rt as it was. The size is set on the material object that
		/// Res.GetMaterial returns and stays set after the call.
		/// </summary>
		public static void BlurTex( this RenderTexture rt, float size = 1, int iterations = 3 ){
			var mat = Res.GetMaterial("Blur");
			mat.SetFloat( shaderPropertyId_Size, size );

			var tmp = RenderTexture.GetTemporary(rt.width, rt.height, 24, RenderTextureFormat.Default);
			tmp.filterMode = FilterMode.Bilinear;
			for ( int i = 0; i < iterations; i++ ){
				tmp.DiscardContents();
				Graphics.Blit( rt, tmp, mat );
				rt.DiscardContents();
				Graphics.Blit( tmp, rt );
			}
			RenderTexture.ReleaseTemporary(tmp);
		}

		public static float GetDistance( Position a, Position b ) {
			return Vector3.Distance( a , b );
		}

		/// <summary>
		/// A sphere of radius 0.01 on the character layer finds only a character collider that
		/// contains pos or lies within 0.01 of it.
		/// </summary>
		public static Character GetCharacterAtPosition( Vector3 pos ) {
			return OverlapSphere<Character>( pos, 0.01f, GameLayers.Character );
		}

		/// <summary>
		/// Returns the first collider, in the order OverlapSphereNonAlloc filled the shared buffer,
		/// that has a T component. Returns null when none has one or nothing is hit.
		/// </summary>
		public static T OverlapSphere<T>( Vector3 pos, float radius, LayerMask layerMask ) where T:Component {
			var count = Physics.OverlapSphereNonAlloc( pos, radius, colliderBuffer, layerMask );
			for ( int i = 0; i < count; i++ ) {
				var cha = colliderBuffer[i].GetComponent<T>();
				if ( cha ) return cha ;
			}
			return null;
		}

		public static RaycastHit LinecastCheckObstacle( Vector3 startPos, Vector3 destPos ){
			return LinecastCheckObstacle( startPos, destPos, GameLayers.Obstacle );
		}

		/// <summary>
		/// The first hit on the line, or a default hit (no collider) when the line is clear.
		/// </summary>
		public static RaycastHit LinecastCheckObstacle( Vector3 startPos, Vector3 destPos, LayerMask layerMask ){
			Physics.Linecast( startPos, destPos, out var hit, layerMask );
			return hit ;
		}

		/// <summary>
		/// Any obstacle or character collider within 0.49 of pos, other than excluded, makes the
		/// spot unwalkable, so the loop returns false on the first such hit. With excluded null,
		/// every hit counts. Because a single hit decides, the ten-slot buffer cap does not change
		/// the result.
		/// </summary>
		public static bool CheckWalkable( Vector3 pos, Collider excluded = null ){
			var colliderCount = Physics.OverlapSphereNonAlloc( pos, 0.49f, colliderBuffer, GameLayers.Obstacle | GameLayers.Character );
			for ( int i = 0; i < colliderCount; i++ ){
				var currentCollider = colliderBuffer[i];
				if ( currentCollider == excluded ) {
					continue;
				}
		
				return false ;
			}

			return true ;
		}

		/// <summary>
		/// A random cell of the map that the path grid allows and no obstacle or character holds;
		/// Vector3.zero when there is none.
		/// </summary>
		public static Vector3 GetRandomWalkablePositionInSceneEnv(){
			// The scan covers integer x from 0 to size.x - 1 and z from 0 to size.z - 1 at height
			// 0. Each cell must pass both the environment's own walkable test and the physics
			// check. Example: a 3 by 2 map tests six cells; if four pass, Random.Range(0, 4) picks
			// index 0 to 3, since the int overload excludes its upper bound.
			var env = sceneEnv ;
			var cells = new List<Vector3>();
			for ( int x = 0; x < env.size.x; x++ ) {
				for ( int z = 0; z < env.size.z; z++ ) {
					var pos = new Vector3( x, 0, z );
					if ( env.IsWalkable( pos ) && CheckWalkable( pos ) ) cells.Add( pos );
				}
			}
			return cells.Elem( UnityEngine.Random.Range( 0, cells.Count ) );
		}

		/* when EventSys need method reference, pass through there functions : */
		public static Func<Task> Delegate() => null;
		/// <summary>
		/// Each overload hands its argument straight back. Its typed parameter turns a lambda or
		/// method group into that exact delegate type at the call site, where no target type would
		/// otherwise be known. The parameterless form gives a null Func&lt;Task&gt;.
		/// </summary>
		public static Func<Task> Delegate( Func<Task> evt ) => evt;
		public static Func<T,Task> Delegate<T>( Func<T,Task> evt ) => evt;
		public static Func<T1,T2,Task> Delegate<T1,T2>( Func<T1,T2,Task> evt ) => evt;
		public static Func<T1,T2,T3,Task> Delegate<T1,T2,T3>( Func<T1,T2,T3,Task> evt ) => evt;
		public static Func<T1,T2,T3,T4,Task> Delegate<T1,T2,T3,T4>( Func<T1,T2,T3,T4,Task> evt ) => evt;
		public static Func<T1,T2,T3,T4,T5,Task> Delegate<T1,T2,T3,T4,T5>( Func<T1,T2,T3,T4,T5,Task> evt ) => evt;
		public static Func<T1,T2,T3,T4,T5,T6,Task> Delegate<T1,T2,T3,T4,T5,T6>( Func<T1,T2,T3,T4,T5,T6,Task> evt ) => evt;
		
		/// <summary>
		/// The Action family works the same way for callbacks that return nothing.
		/// </summary>
		public static Action Delegate( Action evt ) => evt;
		public static Action<T> Delegate<T>( Action<T> evt ) => evt;
		public static Action<T1,T2> Delegate<T1,T2>( Action<T1,T2> evt ) => evt;
		public static Action<T1,T2,T3> Delegate<T1,T2,T3>( Action<T1,T2,T3> evt ) => evt;
		public static Action<T1,T2,T3,T4> Delegate<T1,T2,T3,T4>( Action<T1,T2,T3,T4> evt ) => evt;
		public static Action<T1,T2,T3,T4,T5> Delegate<T1,T2,T3,T4,T5>( Action<T1,T2,T3,T4,T5> evt ) => evt;
		public static Action<T1,T2,T3,T4,T5,T6> Delegate<T1,T2,T3,T4,T5,T6>( Action<T1,T2,T3,T4,T5,T6> evt ) => evt;

		/// <summary>
		/// The Func family covers callbacks that return a value, with R last as in Func itself.
		/// </summary>
		public static Func<R> Delegate<R>( Func<R> evt ) => evt;
		public static Func<T,R> Delegate<T,R>( Func<T,R> evt ) => evt;
		public static Func<T1,T2,R> Delegate<T1,T2,R>( Func<T1,T2,R> evt ) => evt;
		public static Func<T1,T2,T3,R> Delegate<T1,T2,T3,R>( Func<T1,T2,T3,R> evt ) => evt;
		public static Func<T1,T2,T3,T4,R> Delegate<T1,T2,T3,T4,R>( Func<T1,T2,T3,T4,R> evt ) => evt;
		public static Func<T1,T2,T3,T4,T5,R> Delegate<T1,T2,T3,T4,T5,R>( Func<T1,T2,T3,T4,T5,R> evt ) => evt;
		public static Func<T1,T2,T3,T4,T5,T6,R> Delegate<T1,T2,T3,T4,T5,T6,R>( Func<T1,T2,T3,T4,T5,T6,R> evt ) => evt;

		/// <summary>
		/// The wait counts from the call in scaled time, while the effect is only queued and spawns
		/// in a later LateUpdate, so duration is not tied to the effect's own lifetime.
		/// </summary>
		public static async Task FadeIn( float duration = 0.2f ) {
			ShowEffect("FadeIn", isUI: true);
			await Util.Wait(duration);
		}
		
		public static async Task FadeOut( float duration = 0.2f ) {
			ShowEffect("FadeOut", isUI: true);
			await Util.Wait(duration);
		}
		
		/// <summary>
		/// Uses the current scene's canvas. Without a canvas, parent and position are both null,
		/// and ShowEffect then falls back to the scene environment as parent.
		/// </summary>
		public static void ShowUIMessageStrip( string msg ) {
			ShowUIMessageStrip( GetCurSceneCanvas(), msg );
		}
		public static void ShowUIMessageStrip( Component parent, string msg ) {
			ShowEffect( "UIMessageStrip", parent: parent, position: parent?.transform.position, init: ins => {
				var t = ins.FindChild<Text>("Text");
				t.text = msg ;
			});
		}
		
		/// <summary>
		/// The card face is filled into the Card child, and Start is placed once at startUIPos. The
		/// End child is set to endUIPos on every Update through the updater keyed Follow.
		/// </summary>
		public static void ShowEffectUIUseCardFly( CardInfo card, Vector3 startUIPos, Vector3 endUIPos ) {
			ShowEffect( "UIUseCardFly", position: startUIPos, isUI: true, init: ins => {
				card.RefreshUICardInfo(ins.Find("Card"));
				
				ins.Find("Start").position = startUIPos;
				var end = ins.Find("End");
				
				end.SetUpdater("Follow", ()=>{
					end.position = endUIPos ;
				});
			});
		}
		
		/// <summary>
		/// The world point is turned into canvas space once, at call time, so a target that moves
		/// afterwards is not followed.
		/// </summary>
		public static void ShowEffectUIUseCardFlyToWorld( CardInfo card, Vector3 startUIPos, Vector3 endWorldPos ) {
			ShowEffectUIUseCardFly( card, startUIPos, WorldToUIPosition(endWorldPos) );
		}
		
		/// <summary>
		/// The bar is tested again inside init because init runs only when the queued effect spawns
		/// in a later LateUpdate, by which time the slider may have been destroyed.
		/// </summary>
		public static void ShowEffectUIBarChange( Slider bar, float v ) {
			ShowEffect( "UIBarChange", init: ins => {
				if ( !bar ) return ;
				bar.value = v;
			});
		}
		
		/// <summary>
		/// The number is rounded up with CeilToInt, so 12.2 shows 13 and -3.7 shows -3. isHeal only
		/// picks the heal or the damage effect; the sign of delta is printed as it is.
		/// </summary>
		public static void ShowEffectHpChange( Vector3 pos, float delta, bool isHeal ) {
			ShowEffect( isHeal ? "UIHealText" : "UIDamageText", position: pos, init: ins => {
				var t = ins.FindChild<TextMesh>("Model");
				t.text = Mathf.CeilToInt( delta ).ToString();
			});
		}
		
		/// <summary>
		/// Same rounding as ShowEffectHpChange, so a delta of 0.5 shows 1.
		/// </summary>
		public static void ShowEffectStaminaChange( Vector3 pos, float delta ) {
			ShowEffect("UIStaminaText", position: pos, init: ins => {
				var t = ins.FindChild<TextMesh>("Model");
				t.text = Mathf.CeilToInt( delta ).ToString();
			});
		}
		
		public static void ShowEffectEnergyChange( Vector3 pos, float delta ) {
			ShowEffect("UIEnergyText", position: pos, init: ins => {
				var t = ins.FindChild<TextMesh>("Model");
				t.text = Mathf.CeilToInt( delta ).ToString();
			});
		}
		
		/// <summary>
		/// The sign comes from isDecrease, and moneyDelta follows it as given, so 50 with
		/// isDecrease shows -50. The Text is read from the effect's root object, not from a child.
		/// </summary>
		public static void ShowEffectUIMoneyChange(Component parent, Vector3 pos, int moneyDelta, bool isDecrease) {
			string id = isDecrease ? "UIDecreaseMoney" : "UIIncreaseMoney";
			ShowEffect( id, parent: parent, position: pos, init: ins => {
				string sign = isDecrease ? "-" : "+";
				Text t = ins.GetComponent<Text>();
				t.text = $"{sign}{moneyDelta}";
			} );
		}

        /// <summary>
        /// Suppresses ShowEffect calls made synchronously inside the action. The flag is cleared
        /// even if the action throws.
        /// </summary>
        public static void DoActionWithoutEffects(Action action) {
            muteEffects = true;
            try { action(); }
            finally { muteEffects = false; }
        }

        /// <summary>
        /// Public entry for an effect at pos; the parent is chosen inside ShowEffect.
        /// </summary>
        public static void ShowEffect( string id, Vector3 pos) {
            ShowEffect(id, position: pos, init: null);
        }

        /// <summary>
        /// Looks up the effect entry at once but defers the spawn to EffectDelayManager, so the
        /// closure runs in a later LateUpdate and can be postponed by DelayUpcomingEffects. An
        /// unknown id queues an action that does nothing. The parent falls back to the scene canvas
        /// for UI effects, then to the scene environment. The instance is loaded inactive and
        /// activated only after its scale, lifetime and sound are set.
        /// </summary>
        private static void ShowEffect(
            string id, Component parent = null, Vector3? position = null,
             Action<Effect> init = null, bool isUI = false
             ) {
            // Checked now rather than inside the queued action, so only calls made during
            // DoActionWithoutEffects are dropped.
            if (muteEffects) return;
            var e = Res.effects.Get( id, true );

            AsDelayableEffectAction(() => {
                if ( e != null ) e.logErrorIfNotPrefab = false;
                if ( e?.prefab != null ) {
                    if ( isUI && parent == null ) parent = Util.GetCurSceneCanvas() ;
                    if ( parent == null ) parent = Util.sceneEnv ;
                    e.allowPooling = true;
                    var obj = e.Load(parent: parent, position: position , active: false ).GetOrAddComponent<Effect>() ;
                    obj.transform.localScale = Vector3.one ;
                    // A lifetime of 0 or less in the entry becomes 10 seconds.
                    obj.lifetime = e?.lifetime > 0 ? e.lifetime : 10;
                    obj.soundId = e.GetRandomSoundId();
                    obj.SetActive(true);

                    var cam = GetWorldCamera();
                    if ( cam ) {
                        if ( ( parent?.transform as RectTransform ) == null ) {  // world space
                            // A parent without a RectTransform means world space. The effect
                            // copies the camera's rotation so it faces the camera, and is moved
                            // half a unit toward the camera.
                            obj.transform.eulerAngles = cam.transform.eulerAngles;
                            obj.transform.position += -cam.transform.forward * 0.5f ;
                        }
                    }

                    // init runs last, on the active and positioned instance, so the helpers above
                    // can overwrite the text or positions it has.
                    init?.Invoke(obj);
                }
            });

        }

		/// <summary>
		/// Every action queued here starts with lifetime 0 and so runs in the manager's next
		/// LateUpdate, unless DelayUpcomingEffects raises that lifetime.
		/// </summary>
		public static void AsDelayableEffectAction( Action action ) {
			EffectDelayManager.main.Enqueue(action);
		}
		
		/// <summary>
		/// Only actions queued during action get the extra time. They are found by skipping the
		/// count the queue had before, which works because Enqueue appends at the end. Example:
		/// with 3 actions pending and 2 effects shown inside action, Skip(3) reaches just those 2,
		/// and each gets dur added to its lifetime.
		/// </summary>
		public static void DelayUpcomingEffects( float dur, Action action ) {
			var oldEffectCount = EffectDelayManager.main.actionCount;

			action?.Invoke();

			EffectDelayManager.main.GetActions().Skip( oldEffectCount ).Foreach( x => {
				if ( x != null ) x.lifetime += dur ;
			});
		}

		/// <summary>
		/// Created lazily as a child of the game on first access to main, and created again
		/// whenever the stored instance compares equal to null.
		/// </summary>
		private class EffectDelayManager : MonoBehaviour {
			private static EffectDelayManager m_main;
			public static EffectDelayManager main {
				get {
					if ( m_main ) return m_main ;
					m_main = game.CreateChildGameObject<EffectDelayManager>( null );
					return m_main ;
				}
			}

			public class DelayedAction {
				public Action action ;
				public float lifetime ;
			}

			/// <summary>
			/// Actions still waiting pass through tmpActions and back, which keeps their order for
			/// the next frame.
			/// </summary>
			private Queue<DelayedAction> actions = new Queue<DelayedAction>();
			private Queue<DelayedAction> tmpActions = new Queue<DelayedAction>();

			public void Enqueue( Action action ) {
				actions.Enqueue( new DelayedAction() { action = action } );
			}

			public int actionCount { get { return actions.Count; } }

			public IEnumerable<DelayedAction> GetActions() {
				return actions ;
			}

			/// <summary>
			/// Subtracts one frame's deltaTime from every pending action and runs each one that
			/// reaches zero or less. A new action has lifetime 0, so it runs in the first
			/// LateUpdate after it was queued. One delayed by 0.5 at 60 frames per second runs
			/// about 30 frames later.
			/// </summary>
			private void LateUpdate() {
				var dt = Time.deltaTime ;
				while ( actions.Count > 0 ) {
					var x = actions.Dequeue();
					x.lifetime -= dt ;
					if ( x.lifetime <= 0 ) {
						x.action?.Invoke();
					} else {
						tmpActions.Enqueue( x );
					}
				}
				while ( tmpActions.Count > 0 ) {
					actions.Enqueue( tmpActions.Dequeue() );
				}
			}
		}
		
		/// <summary>
		/// This is async void, so the delay cannot be awaited. It uses the same scaled-time Wait as
		/// the other helpers.
		/// </summary>
		public static async void PlaySoundDelayed( string soundId, float dur ) {
			await Util.Wait(dur);
			PlaySound( soundId );
		}

		/// <summary>
		/// A null or empty id does nothing, and no clip is looked up for it.
		/// </summary>
		public static void PlaySound( string soundId ) {
			if ( soundId.IsNullOrEmpty() ) return ;

			AudioManager.main.PlaySound( Res.GetSoundClip( soundId ) );
		}
		
		/// <summary>
		/// The positional variant, with the same check for an empty id.
		/// </summary>
		public static void PlaySound( string soundId, Position pos ) {
			if ( soundId.IsNullOrEmpty() ) return ;

			AudioManager.main.PlaySound( Res.GetSoundClip( soundId ), pos );
		}

		public static void PlaybackMusic(string musicId) {
			AudioManager.main.PlaybackMusic( Res.GetMusicClip(musicId), true );
		}
		
		public static void PlayMusic(string musicId) {
			AudioManager.main.PlayMusic( Res.GetMusicClip(musicId), true );
		}

		public static void PauseMusic() {
			AudioManager.main.PauseMusic();
		}

		public static void StopMusic() {
			AudioManager.main.StopMusic();
		}

		public static void FadeInMusic(string musicId) {
			AudioManager.main.FadeInMusic( Res.GetMusicClip(musicId), true );
		}

		/// <summary>
		/// The update action still runs on the frame the end time is reached, and then the updater
		/// removes itself. onFinish is attached as the listener's onRemove. Example: a duration of
		/// 1 started at time 4 calls updateAction every frame up to and including the first frame
		/// at or after time 5.
		/// </summary>
		public static void SetUpdaterForSeconds( this Component target, object id, float duration, Action updateAction, Action onFinish = null ){
			var endTime = Time.time + duration ;
			target.SetUpdater( id, ()=>{
				updateAction?.Invoke(); 
				if ( Time.time >= endTime ) {
					target.RemoveUpdater(id);
				}
			}).onRemove = onFinish ;
		}

		/// <summary>
		/// Even this query adds an UpdateListener to the object when it has none.
		/// </summary>
		public static bool HasUpdater( this Component target, object id ) {
			return target.GetOrAddComponent<UpdateListener>().HasListener(id);
		}

		public static void AddUpdater( this Component target, Action action ){
			target.GetOrAddComponent<UpdateListener>().AddListener(null, action);
		}

		public static void AddUpdater( this Component target, object id, Action action ){
			target.GetOrAddComponent<UpdateListener>().AddListener(id, action);
		}

		/// <summary>
		/// Returns the listener info so callers can set fields such as onRemove, as
		/// SetUpdaterForSeconds does.
		/// </summary>
		public static ListenerComponent.ListenerInfo SetUpdater( this Component target, object id, Action action ){
			return target.GetOrAddComponent<UpdateListener>().SetListener(id, action);
		}

		/// <summary>
		/// Like the query, removal adds an UpdateListener when none exists.
		/// </summary>
		public static void RemoveUpdater( this Component target, object id ){
			target.GetOrAddComponent<UpdateListener>().RemoveListener(id);
		}

		/// <summary>
		/// The LateUpdate and FixedUpdate families mirror the Update one, each backed by its own
		/// listener component type.
		/// </summary>
		public static void AddLateUpdater( this Component target, Action action ){
			target.GetOrAddComponent<LateUpdateListener>().AddListener(null, action);
		}

		public static void AddLateUpdater( this Component target, object id, Action action ){
			target.GetOrAddComponent<LateUpdateListener>().AddListener(id, action);
		}

		public static ListenerComponent.ListenerInfo SetLateUpdater( this Component target, object id, Action action ){
			return target.GetOrAddComponent<LateUpdateListener>().SetListener(id, action);
		}

		public static void RemoveLateUpdater( this Component target, object id ){
			target.GetOrAddComponent<LateUpdateListener>().RemoveListener(id);
		}

		public static void AddFixedUpdater( this Component target, Action action ){
			target.GetOrAddComponent<FixedUpdateListener>().AddListener(null, action);
		}

		public static void AddFixedUpdater( this Component target, object id, Action action ){
			target.GetOrAddComponent<FixedUpdateListener>().AddListener(id, action);
		}

		public static ListenerComponent.ListenerInfo SetFixedUpdater( this Component target, object id, Action action ){
			return target.GetOrAddComponent<FixedUpdateListener>().SetListener(id, action);
		}

		public static void RemoveFixedUpdater( this Component target, object id ){
			target.GetOrAddComponent<FixedUpdateListener>().RemoveListener(id);
		}

		/// <summary>
		/// Generic form for any ListenerComponent subtype, which is added to the object when
		/// missing.
		/// </summary>
		public static void SetListener<T>( this Component target, object id, Action action ) where T:ListenerComponent {
			target.GetOrAddComponent<T>().SetListener( id, action );
		}
		
		/// <summary>
		/// Per-object key and value store, keyed by object with the dictionary's default equality.
		/// </summary>
		class GameObjectMeta : MonoBehaviour {
			public Dictionary<object, object> meta = new Dictionary<object, object>() ;
		}

		/// <summary>
		/// A missing key, a stored null or a value of another type all give defaultValue, because
		/// null never passes the is T test. Example: after SetMeta(id, 3),
		/// GetMeta&lt;string&gt;(id) returns the default.
		/// </summary>
		public static T GetMeta<T>( this Component self, object id, T defaultValue = default(T) ) {
			var value = self.GetOrAddComponent<GameObjectMeta>().meta.TryGetValue( id ) ;
			return value is T ? (T)value : defaultValue ;
		}

		/// <summary>
		/// Returns the stored value so the call can be used inside an expression.
		/// </summary>
		public static T SetMeta<T>( this Component self, object id, T value ) {
			self.GetOrAddComponent<GameObjectMeta>().meta[id] = value ;
			return value ;
		}

		/// <summary>
		/// Keeps something drawn for as long as this is called every frame. The first call with an
		/// id runs initAction, and cleanupAction runs once the calls stop.
		/// </summary>
		public static void UpdateDrawer( this Component self, string id, Action initAction, Action cleanupAction ) {
			self.GetOrAddComponent<DrawerCollection>().Draw( id, initAction, cleanupAction ); 
		}

		private class DrawerCollection : MonoBehaviour {
			class Drawer {
				public string id ;
				/// <summary>
				/// Last frame on which the drawer survives without a new Draw call.
				/// </summary>
				public int cleanupFrameCount ;
				public Action initAction ;
				public Action cleanupAction ;
			}
			private List<Drawer> drawers = new List<Drawer>(){} ;
			
			/// <summary>
			/// Removes each drawer whose frame has passed, running its cleanup first. i-- keeps the
			/// loop from skipping the element that moves into the removed slot.
			/// </summary>
			private void Update() {
				for ( int i = 0; i < drawers.Count;i++ ) {
					var x = drawers[i];
					if ( Time.frameCount > x.cleanupFrameCount ) {
						x.cleanupAction();
						drawers.RemoveAt(i);
						i--;
					}
				}
			}

			public void Draw( string id, Action initAction, Action cleanupAction ) {
				var x = FindOrAdd( id, initAction, cleanupAction ) ;
				// Draw at frame 100 sets 102, so Update at frame 103 cleans up unless Draw was
				// called again at frame 101 or 102.
				if ( x != null ) x.cleanupFrameCount = Time.frameCount + 2 ;
			}
			/// <summary>
			/// An existing id takes the new callbacks without running initAction again; only a new
			/// id runs initAction before it is added.
			/// </summary>
			private Drawer FindOrAdd( string id, Action initAction, Action cleanupAction ) {
				foreach ( var x in drawers ) {
					if ( x.id == id ) {
						x.initAction = initAction ;
						x.cleanupAction = cleanupAction ;
						return x ;
					}
				}
				var info = new Drawer() {
					id = id,
					initAction = initAction,
					cleanupAction = cleanupAction,
				};
				initAction() ;
				drawers.Add( info );
				return info ;
			}

			/// <summary>
			/// Re-enabling runs every drawer's initAction again. This pairs with OnDisable, which
			/// cleans all of them up while their entries stay in the list.
			/// </summary>
			private void OnEnable() {
				drawers.Foreach( x => x.initAction() );
			}

			private void OnDisable() {
				drawers.Foreach( x => x.cleanupAction() );
			}
		}
		
		public class UIMessageBox : UIWindow {
			public string title = null ;
			public string content = null ;
			public Action onConfirm = null;
			public Action onCancel = null;
			/// <summary>
			/// The open and close sounds are turned off after the base Awake has run.
			/// </summary>
			protected override void Awake() {
				base.Awake();
				allowOpenSound = false ;
				allowCloseSound = false;
			}

			/// <summary>
			/// Confirm and Cancel close the box, then run their callback; Cancel shows only when
			/// there is an onCancel.
			/// </summary>
			public override void Refresh() {
				base.Refresh();
				this.FindChild<Text>("Title").text = title ;
				this.FindChild<Text>("Content").text = content ;
				this.FindChild<Button>("Confirm").Bind( "确认", () => { Close(); onConfirm?.Invoke(); } );
				var cancel = this.FindChild<Button>("Cancel");
				cancel.SetActive( onCancel != null );
				cancel.Bind( "取消", () => { Close(); onCancel?.Invoke(); } );
			}
		}
		
		/// <summary>
		/// Content of the form title&gt;&gt;body is split on &gt;&gt;. Exactly two parts give a
		/// title and a body, so Warning&gt;&gt;Low gold gives the title Warning. Any other count,
		/// one part or three, shows the whole content with no title. The fields are set in init,
		/// before the window opens.
		/// </summary>
		public static void ShowUIMessageBox( string content = null, Action onConfirm = null, Action onCancel = null ) {
			var strs = content?.RegexSplit(">>");
			ShowUIWindow<Util.UIMessageBox> ( (_w) =>{
				_w.title = strs?.Length == 2 ? strs[0] : null ;
				_w.content = strs?.Length == 2 ? strs[1] : content ;
				_w.onConfirm = onConfirm;
				_w.onCancel = onCancel;
			} );
		}

		/// <summary>
		/// Runs its callbacks when the GameObject it sits on is destroyed; ListenEvent adds one per
		/// object and appends to onDestroy.
		/// </summary>
		private class EventLifecycleHandler : MonoBehaviour {
			public Action onDestroy ;
			private void OnDestroy() {
				onDestroy?.Invoke();
			}
		}
		
		/// <summary>
		/// Ties a listener to lifecycleObj's lifetime, so it is removed from evt when that object
		/// is destroyed. Calling twice with the same action adds it twice and queues two removals.
		/// </summary>
		public static void ListenEvent( this Component lifecycleObj, TELVIRIXEvent evt, Action action ) {
			evt.AddListener( action );
			lifecycleObj.GetOrAddComponent<EventLifecycleHandler>().onDestroy += ()=> evt.RemoveListener( action ) ;
		}

		public static void ListenEvent<T>( this Component lifecycleObj, TELVIRIXEvent<T> evt, Action<T> action ) {
			evt.AddListener( action );
			lifecycleObj.GetOrAddComponent<EventLifecycleHandler>().onDestroy += ()=> evt.RemoveListener( action ) ;
		}

		public static void ListenEvent<T1,T2>( this Component lifecycleObj, TELVIRIXEvent<T1,T2> evt, Action<T1,T2> action ) {
			evt.AddListener( action );
			lifecycleObj.GetOrAddComponent<EventLifecycleHandler>().onDestroy += ()=> evt.RemoveListener( action ) ;
		}

		/// <summary>
		/// Listens through ListenEvent, then invokes evt at once so that obj shows the current
		/// state. That invoke reaches every listener on evt, not only this one.
		/// </summary>
		public static void Bind<T>( this T obj, TELVIRIXEvent evt, Action<T> refresh ) where T:Component {
			obj.ListenEvent( evt, () => refresh( obj ) );
			evt.Invoke();
		}

		/// <summary>
		/// The initial invoke passes default(TLastValue), such as null or 0, so refresh has to
		/// accept that value.
		/// </summary>
		public static void Bind<T,TLastValue>( this T obj, TELVIRIXEvent<TLastValue> evt, Action<T,TLastValue> refresh ) where T:Component {
			obj.ListenEvent( evt, (v) => refresh( obj, v ) );
			evt.Invoke(default);
		}
		
		public static void Bind<T,TLastValue>( this T obj, TELVIRIXEvent<TLastValue> evt, Action<T> refresh ) where T:Component {
			obj.ListenEvent( evt, (v) => refresh( obj ) );
			evt.Invoke(default);
		}

		public static void SetClipboard(string str){
			UniClipboard.SetText(str);
		}

		public static string GetClipboard(){
			return UniClipboard.GetText();
		}

		#region Res & Factory
		public static Transform CreateChildFromRes( this Component self, string resName ) {
			return self.CreateChildFromRes<Transform>( resName );
		}

		public static T CreateChildFromRes<T>( this Component self, string resName = null ) where T:Component {
			return CreateFromRes<T>( resName, self );
		}

		public static T CreateChildFromResAddComp<T>( this Component self, string resName = null ) where T:Component {
			return CreateFromResAddComp<T>( resName, self );
		}

		/// <summary>
		/// Adds T to the created root when the prefab lacks it. Returns null when no prefab exists
		/// for the name, which defaults to T's type name.
		/// </summary>
		public static T CreateFromResAddComp<T>( string resName = null, Component parent = null ) where T:Component {
			var t = CreateFromRes( resName ?? typeof(T).Name, parent );
			return !t ? null : t.GetOrAddComponent<T>();
		}

		public static Transform CreateFromRes( string resName, Component parent = null ) {
			return CreateFromRes<Transform>( resName, parent );
		}

		/// <summary>
		/// Res.GetPrefab is called with false as its second argument, and a missing prefab returns
		/// null here instead of being instantiated. Example: CreateFromRes&lt;Button&gt;() with no
		/// name loads the prefab named Button.
		/// </summary>
		public static T CreateFromRes<T>( string resName = null, Component parent = null ) where T: Component {
			resName = resName ?? typeof(T).Name ;// type name as default
			var prefab = Res.GetPrefab<T>(resName, false);
			if ( !prefab ) return null ;
			var ins = UnityEngine.Object.Instantiate( prefab, parent?.transform ) ;
			ins.name = ins.name.Replace("(Clone)","") ;// remove (Clone) suffix
			return ins ;
		}

		public static Transform CreateChildFromRes_Prefab( this Component obj, string prefabId = null ){
			return obj.CreateChildFromRes_Prefab<Transform>( prefabId );
		}

		/// <summary>
		/// Prefixes Prefab/, so a T named Card loads Prefab/Card.
		/// </summary>
		public static T CreateChildFromRes_Prefab<T>( this Component obj, string prefabId = null ) where T:Component {
			prefabId = prefabId ?? typeof(T).Name ;
			return obj.CreateChildFromRes<T>( $"Prefab/{prefabId}" );
		}

		public static T CreateChildFromResAddComp_Prefab<T>( this Component obj, string prefabId = null ) where T:Component {
			prefabId = prefabId ?? typeof(T).Name ;
			return obj.CreateChildFromResAddComp<T>( $"Prefab/{prefabId}" );
		}

		/// <summary>
		/// Tries three sources in order: CharacterModel/modelId, then the child named modelId
		/// inside Modelset/Character, then CharacterModel/UnknownModel. Only the first source gets
		/// the character sorting layer. Whatever is found is renamed Model so GetModel can find it.
		/// </summary>
		public static Transform CreateChildCharacterModel( this Component obj, string modelId ){
			var newModel = obj.CreateChildFromRes( "CharacterModel/"+modelId );
			if ( newModel ) {
				newModel.SetChildrenSorting( GameSortingLayers.Character );
			}
			
			if ( !newModel ) {
				newModel = obj.CreateChildFromModelset( "Character", modelId );
			}

			if ( !newModel ) {
				newModel = obj.CreateChildFromRes( "CharacterModel/UnknownModel" );
			}

			newModel.name = "Model" ;

			return newModel ;
		}

		/// <summary>
		/// Instantiates the whole modelset under obj only to copy one child out of it.
		/// </summary>
		private static Transform CreateChildFromModelset( this Component obj, string modelsetId, string modelId ) {
			var modelset = obj.CreateChildFromRes( $"Modelset/{modelsetId}" );
			var raw = modelset?.FindChild<Transform>( modelId );
			var model = raw?.CloneGameObjectAsChild( obj.transform );
			// Only the clone stays; the modelset instance it was taken from goes.
			if ( modelset ) modelset.DestroyImmediateGameObject();
			return model;
		}

		public static T CreateChildEntityInactive<T>( this Component self, string id = null ) where T:Component {
			return self.CreateChildEntity<T>( id, active: false );
		}

		public static T CreateChildEntity<T>( this Component self, string id = null ) where T:Component {
			return self.CreateChildEntity<T>( id, active: true );
		}

		/// <summary>
		/// The entity entry is looked up by id, or by T's name, together with typeof(T). A missing
		/// entry gives null, and active decides whether the instance starts active.
		/// </summary>
		private static T CreateChildEntity<T>( this Component self, string id, bool active ) where T:Component {
			var info = Res.entities.Get( id ?? typeof(T).Name, typeof(T) );
			return info?.Load<T>( self, active: active );
		}

		/// <summary>
		/// Draws a one-unit upward ray for dur seconds, visible in the Scene view or where gizmos
		/// are shown.
		/// </summary>
		public static void DebugDrawPoint( Vector3 pos, Color? color = null, float dur = 5 ) {
			Debug.DrawRay( pos, Vector3.up, color ?? Color.yellow, dur );
		}

		/// <summary>
		/// Uses the world camera to map a world point into the current scene canvas's space.
		/// </summary>
		public static Vector3 WorldToUIPosition( Vector3 worldPos ) {
			var canvasRect = GetCurSceneCanvasRectTransform() ;
			return canvasRect.WorldToUIPosition(GetWorldCamera(), worldPos);
		}

		public static List<RaycastResult> UIMouseRaycastAll() {
			return EventSystem.current.RaycastAll(Input.mousePosition);
		}

		/// <summary>
		/// Null when the app has no current scene.
		/// </summary>
		public static Canvas GetCurSceneCanvas() {
			return app.currentScene?.canvas;
		}

		public static RectTransform GetCurSceneCanvasRectTransform() {
			return GetCurSceneCanvas()?.transform as RectTransform ;
		}

		public static Bounds WorldToUIBounds( Bounds worldBounds ) {
			return GetCurSceneCanvasRectTransform().WorldToUIBounds(GetWorldCamera(), worldBounds);
		}
		
		public static Vector3 ScreenToUIPosition( Vector2 screenPos ) {
			return GetCurSceneCanvasRectTransform().ScreenToUIPosition(screenPos);
		}

		public static Vector3 GetMouseUIPosition() {
			return GetCurSceneCanvasRectTransform().ScreenToUIPosition(Input.mousePosition);
		}

		/// <summary>
		/// A null rect gives false. Otherwise the rect's screen rectangle, computed with the UI
		/// camera, is tested.
		/// </summary>
		public static bool ContainsScreenPosition( this RectTransform rect, Vector3 pos ) {
			return rect?.GetScreenRect( GetUICamera() ).Contains(pos) ?? false;
		}
		
		/// <summary>
		/// Input.mousePosition has z 0, so the point lies at the camera's own depth; the XZ variant
		/// projects onto a plane instead.
		/// </summary>
		public static Vector3 GetMouseWorldPosition( Camera cam = null ) {
			if ( cam == null ) cam = GetWorldCamera();
			return cam.ScreenToWorldPoint( Input.mousePosition );
		}
		public static Vector3 GetMouseWorldPositionPlaneXZ( Camera cam = null ) {
			if ( cam == null ) cam = GetWorldCamera();
			return cam.GetWorldPositionOnPlaneXZ( Input.mousePosition, 0 );
		}

		public static Vector3 WorldToScreenPoint( Vector3 pos, Camera cam = null ) {
			if ( cam == null ) cam = GetWorldCamera();
			return cam.WorldToScreenPoint(pos);
		}

		/// <summary>
		/// Null when the scene has no component or no UI camera.
		/// </summary>
		public static Camera GetUICamera() {
			return app.currentScene?.component?.uiCamera;
		}

		/// <summary>
		/// Falls back to Camera.main when the scene gives no world camera.
		/// </summary>
		public static Camera GetWorldCamera() {
			return app.currentScene?.component?.worldCamera ?? Camera.main;
		}

		public static T MouseRaycast<T>(LayerMask layerMask) where T : Component {
			return MouseRaycast(layerMask).collider?.GetComponent<T>();
		}

		public static Character MouseRaycastCharacter() {
			return MouseRaycast<Character>( GameLayers.Character );
		}

		/// <summary>
		/// Casts a ray from the world camera through the mouse with no distance limit. When nothing
		/// is hit, the returned RaycastHit is default with a null collider, which
		/// MouseRaycast&lt;T&gt; turns into a null result.
		/// </summary>
		public static RaycastHit MouseRaycast(LayerMask layerMask) {
			RaycastHit rhit;
			Ray camRay = GetWorldCamera().ScreenPointToRay(Input.mousePosition);
			Physics.Raycast(camRay, out rhit, float.PositiveInfinity, layerMask);
			return rhit ;
		}

		public static void SetChildLabel(this RectTransform obj, string text, Sprite icon, Color color) {
			if ( obj == null ) return ;
			obj.FindChild<RectTransform>("Label").SetLabel( text, icon, color );
		}

		/// <summary>
		/// Text and colour go to the "Text" (or "Label") child, the icon to the "Icon" child, which
		/// hides without one.
		/// </summary>
		public static void SetLabel( this RectTransform obj, string text, Sprite icon, Color color ) {
			if ( obj == null ) return ;
			var t = FindLabelText( obj );
			if ( t ) {
				t.text = text ;
				t.color = color ;
			}
			obj.FindChild<Image>("Icon").SetSprite( icon );
		}

		/// <summary>
		/// Prefers a child named Text and falls back to one named Label.
		/// </summary>
		private static Text FindLabelText( Component obj ) {
			return obj.FindChild<Text>("Text") ?? obj.FindChild<Text>("Label");
		}
		
		/// <summary>
		/// After the native size is set, an AspectRatioFitter on the same object gets the sprite's
		/// width over its height, for example 2 for a 200 by 100 sprite.
		/// </summary>
		public static void SetNativeSizeAndFit( this Image image ) {
			image.SetNativeSize();
			var aspectRatioFitter = image.GetComponent<AspectRatioFitter>();
			var spr = image.sprite ;
			if ( aspectRatioFitter && spr ) aspectRatioFitter.aspectRatio = spr.bounds.size.x / spr.bounds.size.y ;
		}

		/// <summary>
		/// The text is refreshed from getValue on every Update through the updater keyed Bind.
		/// </summary>
		public static void Bind(this Text t, Func<object> getValue) {
			t.SetUpdater("Bind", ()=>{
				t.text = getValue().ToString();
			});
		}
		
		/// <summary>
		/// Passes a null icon, which hides the Icon child.
		/// </summary>
		public static void Bind( this Button obj, string label, Action action, string soundId = "ButtonClick" ) {
			obj.Bind( null, label, action, soundId );
		}

		/// <summary>
		/// A null label keeps the button's text; a null icon hides its "Icon" child. The click
		/// listeners are replaced, so binding again does not stack actions.
		/// </summary>
		public static void Bind( this Button obj, Sprite icon, string label, Action action, string soundId = "ButtonClick" ) {
			var t = FindLabelText( obj );
			if ( label != null && t ) t.text = label ;
			obj.FindChild<Image>("Icon").SetSprite( icon );
			obj.onClick.RemoveAllListeners();
			obj.onClick.AddListener( ()=> {
				PlaySound( soundId );
				action?.Invoke();
			});
		}

		/// <summary>
		/// The action runs when the toggle turns on; setting isOn here does not run it.
		/// </summary>
		public static void Bind( this Toggle obj, string label, bool isOn, Action action, string soundId = "ButtonClick" ) {
			var t = FindLabelText( obj );
			if ( label != null && t ) t.text = label ;
			// Old listeners are removed before isOn is set, so the assignment cannot fire
			// callbacks left from an earlier binding.
			obj.onValueChanged.RemoveAllListeners();
			obj.isOn = isOn ;
			obj.onValueChanged.AddListener( (v)=> {
				// Turning the toggle off plays no sound and runs nothing.
				if ( !v ) return ;
				PlaySound( soundId );
				action?.Invoke();
			});
		}

		/// <summary>
		/// Binds now and returns the binding, so a refresh can apply it again.
		/// </summary>
		public static Action BindAndRefresh( this Button obj, Sprite icon, string label, Action action ) {
			Action bind = ()=> obj.Bind( icon, label, action );
			bind();
			return bind ;
		}

		public static Action BindAndRefresh( this Button obj, string label, Action action ) {
			return obj.BindAndRefresh( null, label, action );
		}

		/// <summary>
		/// Shows the index-th copy of prefab under group (made on first use, the prefab stays
		/// hidden) and lets init set it up. Copies a window refresh leaves unbound are hidden.
		/// </summary>
		public static void BindCardElement( RectTransform group, RectTransform prefab, int index, Action<RectTransform,int> init ) {
			init( prefab.GetOrCloneElement( group, index ), index );
		}

		public static void BindCardButton( RectTransform group, Button prefab, int index, Action<Button,int> init ) {
			init( prefab.GetOrCloneElement( group, index ), index );
		}

		/// <summary>
		/// A button from "Entity/UI/Button" (label in its "Text" child) under parent.
		/// </summary>
		public static Button AddButton( RectTransform parent, string label, Action onClick ) {
			var btn = CreateFromRes<Button>( "Entity/UI/Button", parent );
			btn.Bind( label, onClick );
			return btn ;
		}

		/// <summary>
		/// The size the text takes when drawn by the window text ("Entity/UI/WindowText").
		/// </summary>
		public static Vector2 MeasureTextRenderSize( string text ) {
			// Created without a parent and destroyed right after measuring, so nothing stays in
			// the scene.
			var t = CreateFromRes<Text>( "Entity/UI/WindowText" );
			t.text = text ;
			var size = new Vector2( t.preferredWidth, t.preferredHeight );
			UnityEngine.Object.DestroyImmediate( t.gameObject );
			return size ;
		}
		
		/// <summary>
		/// The getter's value is written before the listener is added, so this first assignment
		/// does not reach setter.
		/// </summary>
		public static void Bind( this Slider obj, Func<float> getter, Action<float> setter ) {
			// init value
			obj.value = getter();

			obj.onValueChanged.AddListener( (v)=> setter(v) );
		}

		public static string AddRichTagSilver(this string str) {
			return str.AddRichTagColor("silver");
		}
		public static string AddRichTagYellow(this string str) {
			return str.AddRichTagColor("yellow");
		}
		public static string AddRichTagGreen(this string str) {
			return str.AddRichTagColor("green");
		}
		public static string AddRichTagBlue(this string str) {
			return str.AddRichTagColor("blue");
		}
		public static string AddRichTagRed(this string str) {
			return str.AddRichTagColor("red");
		}
		public static string AddRichTagColor(this string str, string colorCode) {
			return str.AddRichTag( "color", colorCode );
		}
		public static string AddRichTagSize(this string str, int size) {
			return str.AddRichTag( "size", size );
		}
		public static string AddRichTagItalic(this string str) {
			return str.AddRichTag( "i" );
		}
		public static string AddRichTagBold(this string str) {
			return str.AddRichTag( "b" );
		}
		/// <summary>
		/// Without an argument, AddRichTag("b") turns Ace into &lt;b&gt;Ace&lt;/b&gt;.
		/// </summary>
		public static string AddRichTag(this string str, string tag) {
			return $"<{tag}>{str}</{tag}>";
		}
		/// <summary>
		/// With an argument, the value follows = inside the opening tag: AddRichTagSize(20) turns
		/// Ace into &lt;size=20&gt;Ace&lt;/size&gt;, and the colour helpers pass names such as
		/// yellow.
		/// </summary>
		public static string AddRichTag(this string str, string tag, object arg) {
			return $"<{tag}={arg}>{str}</{tag}>";
		}

		/// <summary>
		/// false clears the override so the default UI material applies again; true sets the
		/// grayscale material from Res.
		/// </summary>
		public static Image SetGrayscale( this Image c, bool v ) {
			c.material = v == false ? null : Res.UIGrayscaleMaterial ;
			return c ;
		}

		public static Text SetGrayscale( this Text c, bool v ) {
			c.material = v == false ? null : Res.UIGrayscaleMaterial ;
			return c ;
		}

		/// <summary>
		/// Covers the active Image and Text components under comp, comp included; inactive ones
		/// keep their material.
		/// </summary>
		public static Component SetUIChildrenGrayscale( this Component comp, bool v ) {
			comp.GetComponentsInChildren<Image>().Foreach( x => x.SetGrayscale(v) );
			comp.GetComponentsInChildren<Text>().Foreach( x => x.SetGrayscale(v) );
			return comp ;
		}

		// 为了能让策划知道是否开启了调试模式;
		public static bool isDebugging {
			get {
				// True in the editor, or in a build whose data folder holds a Debug.txt file. The
				// file is checked on every read.
				return Application.isEditor || System.IO.File.Exists(Application.dataPath + "/Debug.txt");
			}
		}

		/// <summary>
		/// A null sprite disables the Image so nothing is drawn. A missing image returns null,
		/// which lets SetLabel and Bind call this on a FindChild result that may not exist.
		/// </summary>
		public static Image SetSprite( this Image image, Sprite sprite ) {
			if ( !image ) return null ;
			image.sprite = sprite ;
			image.enabled = image.sprite != null ;
			return image ;
		}

		public static void SetChildrenCanvasRendererColor( this Component obj, Color c ) {
			obj.GetComponentsInChildren<CanvasRenderer>().Foreach( x => x.SetColor(c) );
		}

		/// <summary>
		/// Opens the window under the current scene canvas. The resource is UIWindow/ plus the
		/// ResId attribute's id, or the type name when there is no attribute.
		/// </summary>
		public static T ShowUIWindow<T>( Action<T> init = null ) where T:UIWindow {
			return GetCurSceneCanvas().CreateChildUIWindow<T>( id:null, init );
		}
		
		/// <summary>
		/// init runs on the created window before Open, so the fields it sets are already in place
		/// when Open is called.
		/// </summary>
		public static T CreateChildUIWindow<T>( this Component self, string id, Action<T> init ) where T:UIWindow {
			var w = self.CreateChildUIWindowInactive<T>( id );
			init?.Invoke(w);
			w.Open();
			return w;
		}
		
		/// <summary>
		/// Example: for Util.UIMessageBox without a ResId attribute the resource is
		/// UIWindow/UIMessageBox, because Type.Name leaves out the enclosing class.
		/// </summary>
		public static T CreateChildUIWindowInactive<T>( this Component self, string id = null ) where T:UIWindow {
			var resId = id ?? GetResId( typeof(T) );
			return self.CreateChildFromResAddComp<T>( $"UIWindow/{resId}" );
		}

		private static string GetResId( this Type type) {
			return type .GetCustomAttribute<ResIdAttribute>() ?.id ?? type.Name;
		}

		/// <summary>
		/// inherit defaults to true, so an attribute on a base class also counts for a derived
		/// window type.
		/// </summary>
		private static T GetCustomAttribute<T>( this Type type, bool inherit = true ) where T:Attribute {
			return type .GetCustomAttributes( inherit ) .FirstOrDefault(x=>x is T) as T ;
		}

		public static string RichFormat(this string str, params object [] args ) {
			return str.RichFormat( args, null );
		}
		/// <summary>
		/// Replaces each {…} placeholder with text chosen by the command's name, lets
		/// customFormatter adjust every result, and returns null for a null str. Matches are found
		/// once, on the original string, so checker carries the running change in length to shift
		/// later positions. Example: a 3-character placeholder at 0 replaced by 6 characters sets
		/// checker to 3, so a placeholder found at 8 in the original is edited at 11.
		/// </summary>
		public static string RichFormat(this string str, object [] args, Func<Command,string,string> customFormatter ) {
			if ( str == null ) return null ;
			MatchCollection matches = richFormatRegex.Matches(str);

			int checker = 0;
			foreach (Match match in matches)
			{
				Group group = match.Groups[0];
				Group tag = match.Groups[1];
				var cmd = Command.Parse( tag.ToString() );
				// index is -1 when the first child is not a number; only the optB branch reads it.
				var index = CodeUtility.TryParseInt(cmd.child0, -1);
				string currentContent = "";
                switch ( cmd?.name ) {
                    // yel and red wrap the first child's own value in a colour tag, while cn and
                    // opt read the argument the first child indexes.
                    case "yel":
                        currentContent = cmd.child0?.valueString.AddRichTagYellow();
			            break;
                    case "red":
                        currentContent = cmd.child0?.valueString.AddRichTagRed();
			            break;
			        // cn shows the display name of the card whose id is that argument, or nothing
			        // when no card matches.
			        case "cn":
			            currentContent = GetCardDisplayName( GetArgString( args, cmd.child0 ) ) ?? "";
			            break;
                    // opt shows the second child's name with its quotes trimmed when the indexed
                    // argument exists and is not null; otherwise it shows nothing.
                    case "opt":
                        currentContent = GetArgString( args, cmd.child0 ) != null ? cmd.child1?.name.Trim('\'') : "" ;
			            break;
                    // optB shows the second child when the indexed argument, taken as a bool, is
                    // true.
                    case "optB":
                        currentContent = args.Elem(index).As<bool>() ? cmd.child1 : "" ;
			            break;
                    default:
                        // Any other command whose name is a number has that name replaced by the
                        // argument at that index, and the command is turned back into text with
                        // ToString.
                        if ( int.TryParse( cmd.name, out var i ) ) {
                            cmd.name = args.Elem(i)?.ToString();
                        }
                        currentContent = cmd?.ToString();
                        break;
                }

                // customFormatter sees the parsed command and the text chosen so far, and its
                // return value replaces that text.
                if( customFormatter != null ) currentContent = customFormatter( cmd, currentContent );

				// A null result from a branch or from the formatter removes the placeholder and
				// leaves nothing in its place.
				currentContent = currentContent ?? "";

				int subIndex  = group.Index + checker;
				checker += currentContent.Length - group.Length;
				// Remove and then Insert at the shifted index replace exactly the matched text,
				// braces included.
				str = str.Remove(subIndex, group.Length);
				str = str.Insert(subIndex, currentContent);
			}

			return str;
		}

		/// <summary>
		/// A non-numeric index becomes -1, and a null args list gives null.
		/// </summary>
		private static string GetArgString( IList<object> args, string argIndexString ) {
			var index = CodeUtility.TryParseInt(argIndexString, -1);
			return args?.Elem(index)?.ToString() ;
		}
		#endregion
	}
}
