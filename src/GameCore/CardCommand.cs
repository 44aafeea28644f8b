/*
 * Models one node of a card script. Its name is split on dots into an access path, and the last
 * segment names a method on a CardCommandRunner. That method is invoked with the node's children
 * run as its arguments. Card context (user, target, card, positions, buff host) lives on the root
 * node, so every node in a tree shares it. PostInit first maps operator names to method names. It
 * then expands commands whose setting carries remap code, substituting get_N tokens with this
 * node's children, and finally rewrites leaf names through regex sugars. Derived data is cached
 * lazily, and a rename clears only the path, setting and remapping-type caches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Text.RegularExpressions;


namespace GameCore
{
	public class CardCommand : Command<CardCommand>
	{
		public struct SyntaxSugar
		{
			public string pattern;
			public System.Text.RegularExpressions.Regex regex;
			public string replacement;

			public SyntaxSugar(string pattern, string replacement)
			{
				// The anchors make PostInit's Regex.Replace rewrite a name only when the whole
				// name matches, never a fragment inside it.
				this.pattern     = "^" + pattern + "$";
				this.replacement = replacement;

				regex = new Regex(pattern, RegexOptions.IgnoreCase);
			}
		}

		private CardCommandRunner runner;

        #region Access



        public const string eventAccessName = "evt";

		public const char accessPathSeparatorToken = '.';

		private string[] m_accessPath = null; // "a.b.c" -> ["a", "b", "c"]

		/// <summary>
		/// Split once and cached; a null name yields a null path.
		/// </summary>
		public string[] accessPath =>
			m_accessPath ??= name?.Split(accessPathSeparatorToken);

        protected override void OnNameChanged()
        {
            ClearCaches();
        }

        public string accessName                 => accessPath?.LastElem();       // "a.b.c" -> "c"

		public string accessNameToLower          => accessName?.ToLower();

		/// <summary>
		/// True when the segment before the last is "evt". For example, "evt.onHit" is an event
		/// whose evtId is "onHit".
		/// </summary>
		public bool isEvent                      => accessPath.LastElem(1) == eventAccessName;

		public string evtId                      => isEvent ? accessName : null;

		public string id                         => accessName;

		#endregion
		#region Setting

		private CardCommandInfo              m_setting = null;

		/// <summary>
		/// Looked up by the last path segment only, so "user.heal" and "heal" share one setting.
		/// </summary>
		public CardCommandInfo setting            => m_setting ??= Res.CardCommands.Get(id, false);

        private string m_remappingTargetType;

		public string remappingTargetType            => m_remappingTargetType ??= LoadValidRemappingTargetType();

        private string LoadValidRemappingTargetType()
        {
            // Walks this node and then its ancestors, taking the first path root found. For
            // example, a plain "heal" under "user.x" inherits "user". With no root anywhere, it
            // falls back to "target".
            return GetRemappingTargetTypesInParent().FirstOrDefault(x => x != null) ?? "target";
        }

        private IEnumerable<string> GetRemappingTargetTypesInParent()
        {
            foreach (CardCommand cmd in GetSelfAndParents())
            {
                string type = cmd.GetRemappingTargetType();
                if (type != null) yield return type;
            }
        }

		private string GetRemappingTargetType()
		{
			// A root counts only for names with two or more segments that do not start with "evt".
			// So "user.heal" gives "user", while "heal" and "evt.onHit" give null.
			string root         = accessPath?.Elem(0);
			bool   isPath       = accessPath?.Length > 1 && root != eventAccessName;
			return isPath ? root : null;
		}

        private void ClearCaches()
        {
            m_accessPath         = null;
            m_remappingTargetType   = null;
            m_setting            = null;
        }

        #endregion

        #region Card

		private Vector3?          m_targetPosition;
		private Vector3?          m_selectedPosition;
		private Character         m_buffHost;
		private Character         m_target;
		private Character         m_user;
		private CardInfo          m_card;
		private CardEffectCommand m_effectCommand;
        
        public bool isBuff                       => card?.isBuff == true;

		/// <summary>
		/// These accessors read and write the root's fields, so setting a value on any node changes
		/// it for the whole tree.
		/// </summary>
		public Vector3? targetPosition
		{
			get => root.m_targetPosition;
			set => root.m_targetPosition = value;
		}

		public Vector3? selectedPosition
		{
			get => root.m_selectedPosition;
			set => root.m_selectedPosition = value;
		}

		public Character buffHost
		{
			get => root.m_buffHost;
			set => root.m_buffHost = value;
		}

		public Character target
		{
			get => root.m_target;
			set => root.m_target = value;
		}

		public Character user
		{
			get => root.m_user;
			set => root.m_user = value;
		}

		public string cardId => card?.id;

		public CardInfo card
		{
			get => root.m_card;
			set => root.m_card = value;
		}

		/// <summary>
		/// Unlike the context fields, the effect command is kept per node.
		/// </summary>
		public CardEffectCommand effectCommand
		{
			get => m_effectCommand ??= LoadEffectCommand();
			set => m_effectCommand = value;
		}

		private CardEffectCommand LoadEffectCommand()
		{
			// A null setting makes the bool? null, and null != false is true. So a missing setting
			// and empty effect code both give null.
			return setting?.effectCode.IsNullOrEmpty() != false
			?      null : CardEffectCommand.Parse(setting?.effectCode);
		}

		protected override string ToDebugStringNoChildren()
		{
			return $"{base.ToDebugStringNoChildren()}\t\t(remappingTargetType:{remappingTargetType}";
		}
		#endregion

		#region Description
		private string              m_description            = null;

		public  string description
		{
			get => m_description ??= LoadDescription();
			set => m_description =   value;
		}
		private string LoadDescription()
		{
			// an event's children are the commands to run, not the arguments of its description
			CardCommand[] children   = isEvent ? null : this.children?.ToArray();
            
            string        description = null;
			// For a group, this joins the non-empty descriptions of its children with commas.
			if (isGroup) description += this.children?.Select(x => x.description).ToArray().Where(x => !x.IsNullOrEmpty()).JoinStrings(",");

            CardCommandInfo currentInfo = Res.CardCommands.Get(name, false);
			if (currentInfo != null)
			{
				// An info for the full name describes the command, and the children are passed as
				// its arguments.
				description +=  currentInfo.GetDecoratedDescription(children);
			}
			else if (accessPath != null)
			{
				for (var i = 0; i < accessPath.Length; i++)
				{
					string path = accessPath[i];
					// Otherwise each path segment contributes its own info's text. Only the last
					// segment receives the children as arguments.
					description += Res.CardCommands.Get(path, false)?.GetDecoratedDescription(i==accessPath.Length-1?children:null);
				}
			}
            
            // Events append their children's descriptions after a comma.
            if (isEvent) description += "," + this.children?.Select(x => x.description).ToArray().Where(x => !x.IsNullOrEmpty()).JoinStrings(",");

            return description;
		}
		#endregion


		#region Quote

		private List<CardInfo> m_quotedCards = null;

		public List<CardInfo> quotedCards
		{
			get => m_quotedCards ??= LoadQuotedCards();
			set => m_quotedCards = value;
		}

		private List<CardInfo> LoadQuotedCards()
		{
			// Flattens both sources, drops nulls and keeps the first card per id. Children's cards
			// therefore win over cards found in the description text.
			return _LoadQuotedCards().SelectMany(x => x).Where(x => x != null).GroupBy(x => x.id).Select(x => x.First()).ToList();
		}

		private IEnumerable<List<CardInfo>> _LoadQuotedCards()
		{
			CardInfo[] displayCard = children?.Select(x => x.card).ToArray();

			if (displayCard       != null) yield return displayCard.ToList();
			// Reading description here may trigger LoadDescription.
			if (description != null) yield return CardInfo.FindDisplayCardsInString(description);
		}

		#endregion

		#region Run

		public Character TryRemapTarget(Character target)
		{
			// Unknown types fall through to the default and return the given target unchanged.
			switch (remappingTargetType)
			{
				case "tgt":
				case "target":
					return target;
				case "user":
					return user;
				case "clsLivTmt":
					return user.GetClosestLivingTeammate();
				case "visClsLivTmt":
					return user.GetVisibleClosestLivingTeammate();
				case "buffHost":
					return buffHost;
				case "applier":
				case "sender":
				case "atker":
				case "attacker":
					// The attacker aliases resolve to whoever last sent an event to the target.
					return target?.lastEventSender;
				default:
					return target;
			}
		}

		public IEnumerable<CardCommand> GetChildEvents()
		{
			return GetChildrenDeep().Where(x => x.isEvent);
		}

        void RunChildren()
        {
            if (children == null) return;
            foreach (var child in children)
            {
                child.Run();
            }
        }

        public void RunChildEvent(string evtId)
        {
            if (children == null) return;
            // Runs the children of each matching event descendant. The event node itself would
            // return null from Run.
            GetChildEvents().Where(x => x.evtId == evtId).Foreach(x => x.RunChildren());

        }

        public bool HasChildEvent(string evtId)
        {
            return GetChildEvents().Any(x => x.evtId == evtId);
        }

		/// <summary>
		/// Updated on every non-event Run, just before the method is invoked.
		/// </summary>
		public static int globalLastRunCommandFrameCount { get; private set; } = 0;
		public static CardCommand globalLastRunCommand { get; private set; } = null;

		public T Run<T>()
		{
			// A result of another type yields default(T). For example, Run<int> on a string result
			// gives 0.
			return Run(typeof(T)) is T result ? result : default;
		}

		public object Run() { return Run(null); }

        public Character remappedTarget      => TryRemapTarget(target);


        

        private object Run(Type returnType)
        {
            // Events run only through RunChildEvent, which executes their children.
            if (isEvent) return null;

            globalLastRunCommandFrameCount = Time.frameCount;
            globalLastRunCommand           = this;

            bool is_return_cmd           = returnType.Is(typeof(CardCommand));
            object returnValue           = InvokeMethod(returnType);

            
            
            // A caller asking for the command itself receives this without any effect being shown.
            if (!is_return_cmd)
            {
                TryRunEffect();
            }

            return returnValue;
        }

        private object InvokeMethod(Type returnType)
		{
			if (returnType.Is(typeof(CardCommand)))
			{
				return this;
			}

			object returnValue = null;

			// if this is a group command, run all children
			if (isGroup)
			{
				// A group returns the last child's result.
				children.Foreach(x => returnValue = x.Run());
				return returnValue;
			}
            
			// if this is a pure text command, return its value
			if (isPureText)
			{
				return GetValueByType(returnType);
			}

			// run env method
			returnValue = InvokeEnvMethod();
			if (returnValue is CardCommand retCmd)
			{
				return retCmd.GetValueByType(returnType);
			}

			// A float result requested as int is truncated, for example 2.7f becomes 2.
			if (returnValue is float && returnType.Is(typeof(int))) returnValue = (int)(float)returnValue;

			return returnValue;
		}

		private object InvokeEnvMethod()
		{
            // The argument at index i comes from running child i with that parameter's type;
            // missing children yield null.
            object _EnvMethodArgLoader(int i, Type t) => children?.Elem(i)?.Run(t);

            // A new runner is made when there is none or when the existing one is bound to another
            // command.
            if (runner == null || runner.command != this) runner = new CardCommandRunner();
            runner.command = this;

            try
            {
                // The access name selects the runner method, and childCount gives the argument
                // count. A failure is logged and returns null.
                return CodeUtility.InvokeMethod(runner.GetType(), runner, accessName, childCount, _EnvMethodArgLoader, true);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to invoke method, card:'{card}'. \n{e}");
            }

            return null;
        }

        private void TryRunEffect()
        {
			CardEffectCommand effectCommand = this.effectCommand;
			if (effectCommand == null || effectCommand.effectId == null) return;
			
			Character target = remappedTarget;
			// The selected position wins; otherwise the remapped target's position is used. The
			// effect is raised 0.5 units.
			Vector3? effectPos = selectedPosition ?? target?.position.value;

			if(effectPos == null) return;
			Util.ShowEffect(effectCommand.effectId, effectPos.Value + Vector3.up*0.5f);
		}

		#endregion

		#region Parse

		/// <summary>
		/// Matched only against the whole name, so "a&gt;=b" is left to the syntax sugars.
		/// </summary>
		static string[,] nameRemaps = {
				{ ">="     , "GreaterThanOrEqualTo"  }
				, { "<="     , "LessThanOrEqualTo"     }
				, { "=="     , "EqualTo"               }
				, { "!="     , "NotEqualTo"            }
				, { ">"      , "GreaterThan"           }
				, { "<"      , "LessThan"              }
				, { "+"      , "Plus"                  }
				, { "-"      , "Minus"                 }
				, { "*"      , "Multiply"              }
				, { "/"      , "Divide"                }
			};

		/// <summary>
		/// Applied in array order. For example, "hp&gt;=3" becomes "&gt;=:hp,3", "$a.hp" becomes
		/// "a.get_hp:" and "50%" becomes "GetPercent:50".
		/// </summary>
		static SyntaxSugar[] syntaxSugars = {
				new SyntaxSugar(@"(.+) ?(>=|<=|==|!=|>|<|\+|-|\*|/) ?(.+)", "$2:$1,$3")
				, new SyntaxSugar(@"\$((\w*\.)*)(\w*)"          , "$1get_$3:")
			    , new SyntaxSugar(@"([0-9]*(?:\.[0-9]*)?)%"     , "GetPercent:$1")
			};

		/// <summary>
		/// Matches argument placeholders such as "get_0" and captures the argument index.
		/// </summary>
		private static Regex argTokenRegex = new Regex(@"^get_(\d+)$", RegexOptions.IgnoreCase);

        protected override void PostInit()
        {
            base.PostInit();

            // replace operator names with method names
            for (int i = 0; i < nameRemaps.GetLength(0); i++)
            {
                if (name == nameRemaps[i, 0]) name = nameRemaps[i, 1];
            }
            
            // remap command with the code of it's info
            if(setting is { remapCode: { } remapCode and not "" })
            {
                // These caches are filled before the name and children are replaced. Description,
                // effect and quoted cards therefore describe the original command and its
                // arguments.
                m_description = LoadDescription();
                m_effectCommand = LoadEffectCommand();
                m_quotedCards    = LoadQuotedCards();
                
                // Keeps the text before the last separator; LastIndexOf gives -1 when there is
                // none.
                string remapPrefix = name.TrySubStringByIndex(0, name?.LastIndexOf(accessPathSeparatorToken) ?? -1);
                CardCommand remappedCommand = Parse(remapCode);

                // With remap code "Plus:get_0,get_1" and children 2 and 3, the tokens become
                // clones of 2 and 3.
                ReplaceArgTokens(remappedCommand, children);
                name = remapPrefix + remappedCommand.name;
                this.isCommand = remappedCommand.isCommand;
                SetChildren(remappedCommand.children);
            }

            // replace special strings by syntax sugars
            if (childCount == 0)
			{
				// Only leaves are rewritten. Each changed name is reinitialized before the next
				// sugar sees it.
				for (int i = 0; i < syntaxSugars.Length; i++)
				{
					var  ss           = syntaxSugars[i];
					var  origin_name = name;
					if (name == null) continue;
					name = Regex.Replace(name, ss.pattern, ss.replacement);
					if(origin_name != name) Reinit(name);
				}
			}
        }

        public static void ReplaceArgTokens(CardCommand cmd, IList<CardCommand> args)
        {
            // ToArray snapshots the nodes because the loop removes and replaces children.
            foreach (CardCommand child in cmd.GetChildrenDeep().ToArray())
            {
                if (child.name.IsNullOrEmpty()) continue;

                Match m = argTokenRegex.Match(child.accessName);
                if(!m.Success) continue;

                int argNumber             = CodeUtility.TryParseInt(m.Groups[1].ToString());
                // A token index with no matching argument removes the token node.
                CardCommand passingArgCmd  = args?.Elem(argNumber);
                ReadOnlyCollection<CardCommand> curChildren = child.parent?.children;

                if (passingArgCmd == null)
                    child.parent.RemoveChild(child);
                else if(curChildren != null)
                {
                    int index = curChildren.FindIndex(x => x == child);
                    // Cloning keeps the same argument from being shared when several tokens refer
                    // to it.
                    if (index != -1) child.parent.SetChild(index, passingArgCmd.Clone());
                }
            }
        }
        
        #endregion

    }
}
