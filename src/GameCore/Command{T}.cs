/*
 * Builds and edits a tree of nodes parsed from a compact text syntax, and turns trees back into
 * that text. Parse splits input on top-level semicolons, and each piece goes through ParseSingle
 * and Reinit. Reinit tokenizes a piece with Split and parses each child piece recursively through
 * AddChild(string). A node is a command (a name, then ':' and children), a group (a child list
 * without the flag) or pure text (neither). The child-editing methods keep each child's parent
 * pointing at the node that holds it, and GetParents, root and GetIndexPath walk those links
 * upward.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;


namespace GameCore
{
	/// <summary>
	/// T is the concrete subclass itself, so `this as T` in the parent-linking code yields the
	/// node, and `new T()` lets the static factories build subclass instances.
	/// </summary>
	public class Command<T> where T:Command<T>, new()
	{
		/// <summary>
		/// Setting name first stores the previous value in lastName and then calls OnNameChanged,
		/// so an override of the hook can compare old and new; this also runs when Reinit or the
		/// factory initializers assign the name.
		/// </summary>
		public string name { get{return m_name;} set{lastName = m_name; m_name = value;OnNameChanged();} }
		string m_name;

		protected string lastName{ get; private set;}

		protected virtual void OnNameChanged(){}

		public virtual string nameToLower{ get { return name?.ToLower(); } }

		/// <summary>
		/// Null for nodes that never had a child list, otherwise a read-only wrapper, so callers
		/// must edit through the methods below to keep parent links consistent.
		/// </summary>
		public virtual ReadOnlyCollection<T> children { get { return m_children?.AsReadOnly(); } }

		/// <summary>
		/// Existing children are detached first, then the list is copied so later changes to the
		/// caller's list do not reach this node, and each new child is pointed at this node. A null
		/// list leaves m_children null, so the node stops being a group.
		/// </summary>
		public void SetChildren(IList<T> list)
		{
			ClearChildren();
			m_children = list?.ToList();
			RefreshChildrenParent();
		}

		/// <summary>
		/// A null child list, an out-of-range index or a null entry at that index makes this do
		/// nothing, because GetChild returns null in those cases.
		/// </summary>
		public void RemoveChildAt(int index)
		{
			var foundChild = GetChild(index);
			if(foundChild == null) return;
			foundChild.parent = null;
			m_children.RemoveAt(index);
			RefreshChildrenParent();
		}

		public void RemoveChild(T child)
		{
			// The child's parent is cleared even when the child is not in this list.
			if(child == null) return;
			child.parent = null;
			m_children?.Remove(child);
			RefreshChildrenParent();
		}

		public void SetChild(int index, T child)
		{
			if(!CheckChildIndex(index)) return;
			// The child that was at this index loses its parent link.
			var oldChild = m_children[index];
			if(oldChild != null && oldChild != child) oldChild.parent = null;
			// oldIndex is read before the assignment so that a child already under this node can
			// have its earlier slot removed afterwards; with [a,b,c], SetChild(0,c) writes c at 0
			// and then removes index 2, leaving [c,b].
			var oldIndex = m_children.IndexOf(child);
			m_children[index] = child;
			if(child == null) return;
			//如果已经有parent，则先断开旧关系；已在本节点下时只去掉它原来的位置
			if(oldIndex < 0) child.parent?.RemoveChild(child);
			else if(oldIndex != index) m_children.RemoveAt(oldIndex);
			child.parent = this as T;
		}

		void ClearChildren()
		{
			// Iterates over a snapshot because RemoveChild changes m_children; each removed child
			// has its parent cleared.
			m_children?.ToList()?.Foreach(x=>RemoveChild(x));
		}

		void RefreshChildrenParent()
		{
			// Reasserts every child's parent after the list changes.
			m_children?.Foreach(x=>x.parent = this as T);
		}

		public T GetChild(int index)
		{
			if(!CheckChildIndex(index))return null;
			return m_children[index];
		}

		bool CheckChildIndex(int index)
		{
			if(m_children == null) return false;
			if(index >= 0 && index < m_children.Count) return true;
			return false;
		}

		/// <summary>
		/// The list is created lazily, which turns a childless non-command node into a group. cmd
		/// must not be null, because its parent is set before it is added; it is not removed from
		/// any previous parent.
		/// </summary>
		public virtual void AddChild(T cmd)
		{
			if (m_children == null) m_children = new List<T>();
			cmd.parent = this as T;
			m_children.Add(cmd);
		}

		public virtual T child0 { get { return GetChild(0); } }
		public virtual T child1 { get { return GetChild(1); } }
		public virtual T child2 { get { return GetChild(2); } }
		public virtual T child3 { get { return GetChild(3); } }
		public virtual T child4 { get { return GetChild(4); } }
		/// <summary>
		/// With no children, childCount-1 is -1, which GetChild rejects, so lastChild is null.
		/// </summary>
		public virtual T lastChild{ get{ return GetChild(childCount-1); } }

		public virtual T parent { get; private set; }
		public virtual T root{ get { return GetParents().LastOrDefault(); } }
		/// <summary>
		/// Yields this node first and then each ancestor up to the node with no parent; root takes
		/// the last of these, so a parentless node is its own root.
		/// </summary>
		public virtual IEnumerable<T> GetParents()
		{
			var p = this as T;
			while(true)
			{
				if(p == null) break;
				yield return p;
				p =  p.parent;
			}
		}
		public virtual IEnumerable<T> GetSelfAndParents()
		{
			return GetParents();
		}
		public virtual bool isPureText{get{ return !isCommand && !isGroup;}}
		/// <summary>
		/// A child list, even an empty one, is what separates a group from pure text; isCommand
		/// takes precedence over both.
		/// </summary>
		public virtual bool isGroup { get { return !isCommand && m_children != null; } }
		public virtual bool hasChild { get { return childCount > 0; } }
		public virtual int childCount { get{return children?.Count ?? 0;} }
		public virtual string code { get { return GetCode(); } }

		string GetCode()
		{
			return AppendCode(new StringBuilder()).ToString();
		}

		/// <summary>
		/// Writes the name, a ':' for commands, then the children. Command children and non-empty
		/// groups are wrapped in braces, and other children are followed by a comma unless they are
		/// last. A command f holding text a and command g (with child x) gives "f:a,{g:x}".
		/// </summary>
		StringBuilder AppendCode(StringBuilder sb)
		{
			int childCount = this.childCount;
			if(!StringExtension.IsNullOrEmpty(name))
			{
				var s = name;
				// Only the outermost name has single quotes trimmed from its ends; nested names
				// keep them, so Split still skips the quoted text when it is parsed again.
				if(parent == null)//最顶层不使用'符号
					s = s.Trim('\'');
				sb.Append(s);
			}
			if(isCommand)
				sb.Append(":");
			for(int i = 0; i < childCount; i++)
			{
				var child = children[i];
				var needBracket = child.isCommand || (child.isGroup && child.childCount > 0);

				if(needBracket){sb.Append("{");}
				child.AppendCode(sb);
				if(needBracket){sb.Append("}");}
				if(!needBracket && i < childCount - 1)
					sb.Append(",");
			}
			return sb;
		}
	    //拷贝对象自身并且拷贝children
		public virtual T Clone()
		{
			// The clone gets new child nodes but shares meta and other references with the source;
			// clearing parent makes the copy its own root.
			var c = ShallowCloneSelfDeepCloneChildren();
			c.parent = null;
			return c;
		}

		T ShallowCloneSelfDeepCloneChildren()
		{
			// MemberwiseClone copies the m_children reference, so it is set to null before the
			// cloned children are added; otherwise the clone would append into the source's list.
			var c = (T)this.MemberwiseClone();
			if(m_children != null)
			{
				c.m_children = null;
				foreach(var child in m_children)
				{
					c.AddChild(child.ShallowCloneSelfDeepCloneChildren());
				}
			}
			return c;
		}

		/// <summary>
		/// Pre-order walk: this node first, then each child's subtree in list order.
		/// </summary>
		public IEnumerable<T> GetChildrenDeep()
		{
			yield return this as T; 

			if(m_children == null)yield break;

			foreach(var child in m_children)
			{
				foreach(var c in child.GetChildrenDeep())
				{
					yield return c;
				}
			}
		}


		//添加不会覆盖现有child，而是往后追加
		public virtual void AddChildren(IEnumerable<T> cs)
		{
			if(cs == null)return;
			foreach(var c in cs)
			{
				AddChild(c);
			}
		}
		//添加不会覆盖现有child，而是往后追加
		public virtual void AddChild(string code)
		{
			// Code holding several ';'-separated pieces arrives as one group wrapping them.
			if(StringExtension.IsNullOrEmpty(code)) return;
			AddChild(Parse(code));
		}

 		//格式：self,self:,self:{},self:child0{},self:child0{child1}

		public static T CreateGroup(IEnumerable<T> children)
		{
			var c = new T();
			c.AddChildren(children);
			return c;
		}

		public static T CreateCommand(string name , IEnumerable<T> children)
		{
			var c = new T(){ name = name, isCommand = true };
			c.AddChildren(children);
			return c;
		}

		public static T CreatePureText(string text)
		{
			return new T(){name = text};
		}

		/// <summary>
		/// Empty input returns null. A single piece is returned as is, and several are wrapped in a
		/// new group. Input of only semicolons, such as ";;", gives CreateGroup(null), whose child
		/// list stays null, so the node reports as pure text.
		/// </summary>
		public static T Parse(string code)
		{
			if(StringExtension.IsNullOrEmpty(code))return null;
			var cmds = ParseMultiple(code);
			if(cmds.Count == 0)
				return CreateGroup(null);
			if(cmds.Count == 1)
				return cmds[0];
			return CreateGroup(cmds);
		}

		public static T ParseSingle(string code)
		{
			var c = new T();
			c.Reinit(code);
			return c;
		}

		//格式：m0;m1;m2
		public static List<T> ParseMultiple(string code)
		{
			// Empty pieces are dropped, so "a;;b" gives two nodes.
			var codes = SplitBySemicolon(code).Where(x=>!StringExtension.IsNullOrEmpty(x)).ToList();
			return codes.Select(x=>ParseSingle(x)).ToList();
		}

		/// <summary>
		/// Clears children and the command flag, then rebuilds the node from Split's pieces; empty
		/// code leaves the node unchanged. Child pieces recurse through AddChild(string), which
		/// ignores empty text. PostInit runs last, so it sees the finished node.
		/// </summary>
		public virtual void Reinit(string code)
		{
			if(StringExtension.IsNullOrEmpty(code))return;
			m_children = null; 
			isCommand = false;
			foreach(var t in Split(code))
			{
				var subString = SubStringByIndex(code, t.startIndex, t.endIndex);
				switch(t.type)
				{
					case SplitType.Text: 
						name = subString; 
						break;
					case SplitType.Child: AddChild(subString); break;
					case SplitType.CommandName:
						name = subString;
						isCommand = true;
						break;
				}
			}
			PostInit();
		}

		protected virtual void PostInit(){}

		static string SubStringByIndex(string str, int start, int end)
		{
			return StringExtension.TrySubStringByIndex(str, start, end);
		}

		struct SplitResult
		{
			public SplitType type;
			public int startIndex;
			public int endIndex;
		}

		enum SplitType{Text, Child, CommandName}
		/// <summary>
		/// Each result spans from just after the previous delimiter to just before the current one,
		/// and lastIndex then moves past the delimiter. Only the first top-level ':' marks a
		/// command name. A top-level ',', '{' or the matching '}' closes a child piece, and text
		/// inside single quotes is skipped. For "move:a,b", ':' at 4 gives name 0–3, ',' at 6 gives
		/// child 5–5, and the last piece 7–7 is a child because a ':' was seen.
		/// </summary>
		static IEnumerable<SplitResult> Split(string code)
		{
			int lastIndex = 0;
			Func<int, SplitType, SplitResult> newResult = (i, type)=>
			{
				var t = new SplitResult{ startIndex = lastIndex, endIndex = i - 1, type = type };
				lastIndex = i + 1; 
				return t;
			};
			int bkcnt = 0;//brackets count
			bool cmd = false;//if is command
			bool isInStrings = false;
			for(int i = 0; i < code.Length; i++)
			{
				var c = code[i];
				if(c =='\'') isInStrings = !isInStrings;
				if(isInStrings)continue;
				switch(c)
				{
					case '{': 
						if(bkcnt == 0)
						{
							yield return newResult(i, SplitType.Child);
						}
						bkcnt++;
						break;
					case '}': 
						bkcnt--;
						if(bkcnt == 0)
						{
							yield return newResult(i, SplitType.Child);
						}
						break;
					case ',': 
						if(bkcnt == 0)
						{
							yield return newResult(i, SplitType.Child);
						}
						break;
					case ':':
						if(bkcnt == 0 && !cmd)
						{
							yield return newResult(i, SplitType.CommandName);
							cmd = true;
						}
						break;
					default: break;
				}
			}
			yield return newResult(code.Length, cmd ? SplitType.Child:SplitType.Text);
		}

		/// <summary>
		/// Splits only on ';' outside braces and single quotes, so "a:{b;c};d" yields "a:{b;c}" and
		/// "d"; the trailing piece is always yielded, even when empty.
		/// </summary>
		static IEnumerable<string> SplitBySemicolon(string code)
		{
			if(code == null) yield break;
			int lastIndex = 0;
			var bkcnt = 0;//brackets count
			bool isInStrings = false;
			for(int i = 0; i < code.Length; i++)
			{
				var c = code[i];
				if(c =='\'') isInStrings = !isInStrings;
				if(isInStrings)continue;
				switch(c)
				{
					case ';': 
						if(bkcnt == 0)
						{
							yield return SubStringByIndex(code, lastIndex, i-1);
							lastIndex = i+1; 
						}
						break;
					case '{': 	bkcnt++; break;
					case '}': 	bkcnt--; break;
					default: break;
				}
			}

			yield return SubStringByIndex(code, lastIndex, code.Length - 1);
		}

		public virtual string valueString { get { return code; } }

		/// <summary>
		/// Parses the text as a float and truncates toward zero, so "3.7" gives 3 and unparsable
		/// text gives 0.
		/// </summary>
		public virtual int valueInt { get { return (int)TryParseFloat(valueString); } }

		public virtual float valueFloat { get { return TryParseFloat(valueString);} }

		/// <summary>
		/// Case-insensitive match on "true"; anything else, including null, is false.
		/// </summary>
		public virtual bool valueBool { get { return valueString?.ToLower() == "true"; } }

		public virtual object GetValueByType(System.Type type)
		{
			// Nullable<T> takes the value of T, and any enum type is parsed from the text by name.
			type = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
			if(type != null && type.IsEnum) return System.Enum.Parse(type, valueString);
			switch(type?.FullName)
			{
				case "System.Single":return valueFloat;
				case "System.Int32":return valueInt;
				case "System.String":return valueString;
				case "System.Boolean":return valueBool;
				case "System.Enum":return System.Enum.Parse(type, valueString);
				default: break;
			}
			// A null or unsupported type gets the node itself.
			return this;
		}

		#region  implicit

		/// <summary>
		/// A null node converts to null, 0 or false.
		/// </summary>
		public static implicit operator string(Command<T> v) { return v?.code; }

		public static implicit operator float(Command<T> v) { return v?.valueFloat ?? 0; }
		
		public static implicit operator int(Command<T> v) { return v?.valueInt ?? 0; }

		public static implicit operator bool(Command<T> v) { return v?.valueBool ?? false; }

		public static implicit operator Command<T>(string v) { return Parse(v); }

		public static implicit operator Command<T>(int v) { return Parse(v.ToString()); }

		public static implicit operator Command<T>(float v) { return Parse(v.ToString()); }

		/// <summary>
		/// Lowercased so that valueBool reads the value back as true.
		/// </summary>
		public static implicit operator Command<T>(bool v) { return Parse(v.ToString().ToLower()); }

		#endregion

		public override string ToString()
		{
			return code;
		}

		static float TryParseFloat(string str, float defaultValue = 0)
		{
			float value; 
			bool isParse = float.TryParse(str, out value);
			return isParse ? value : defaultValue;
		}

		public string ToDebugString()
		{
			return ToDebugStrings(this, 0).ToArray().JoinStrings("\n");
		}

		/// <summary>
		/// One line per node in pre-order, indented by one tab per depth level.
		/// </summary>
		static IEnumerable<string> ToDebugStrings(Command<T> node, int level)
		{
			var indent = new string('\t', level);
			yield return indent + node.name;
            if(node.children != null)
            {
            	foreach(var child in node.children)
            	{
            		foreach(var str in ToDebugStrings(child, level + 1))
            		{
            			yield return str;
            		}
            	}
            }
        }

        /// <summary>
        /// Wraps the name in a Unity rich-text color tag: blue for commands, green for groups, and
        /// no tag for pure text.
        /// </summary>
        protected virtual string ToDebugStringNoChildren()
        {
			if(isCommand) 
				return AddColorTag(name, "blue");
			else if(isGroup) 
				return AddColorTag(name, "green");
			else return name;
        }

        static string AddColorTag(string text, string colorCode)
        {
        	return string.Format("<color={0}>{1}</color>", colorCode, text);
        }

        /// <summary>
        /// Indices are listed from this node up to the root, which adds a final 0; the second child
        /// of the root's first child gives "1/0/0".
        /// </summary>
        protected string GetIndexPath()
        {
            return EnumIndices(this).Select(x=>x.ToString()).JoinStrings("/");
        }

        protected static IEnumerable<int> EnumIndices(Command<T> node)
        {
        	if(node.parent == null)
        	{
        		yield return 0;
        	}
        	else
        	{
        		// Finds this node among the parent's children by reference; if it is absent, the
        		// default tuple gives 0.
        		yield return node.parent.children.Select( (x, i) => (x, i) ).FirstOrDefault(x=>x.x == node).i;
        		foreach(var i in EnumIndices(node.parent))
        		{
        			yield return i;
        		}
        	}
        }
        /// <summary>
        /// Set by Reinit on a top-level ':' or by CreateCommand; it decides the ':' and the braces
        /// written by AppendCode.
        /// </summary>
        public bool isCommand;

        /// <summary>
        /// Null means the node has no child list; an empty list still makes it a group.
        /// </summary>
        List<T> m_children;

        /// <summary>
        /// Not read by this class; Clone copies the reference into the copy.
        /// </summary>
        public object meta;

	}
}
