using System;
using System.Collections.Generic;
using System.Dynamic;

namespace A5DotNetReentry
{
	/// <summary>
	/// An Xbasic value held by the interpreter: a dot variable's members, or a host class instance
	/// that also answers methods. Several XBasicObject wrappers may share one value.
	/// </summary>
	internal class XBasicValue
	{
		public readonly string TypeName;
		public readonly Dictionary<string, object> Members = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public XBasicValue(string TypeName)
		{
			this.TypeName = TypeName;
		}

		/// <summary>
		/// A method of the value's class; a plain dot variable has none.
		/// </summary>
		public virtual object InvokeMethod(string Method, object[] Args)
		{
			throw new XBasicErrorException("Method not found: " + TypeName + "." + Method);
		}
	}

	/// <summary>
	/// A .NET handle on an Xbasic value: a dynamic, case-insensitive property bag whose members may be
	/// read and written by dotted path. Numbers are held as Xbasic numbers (double). Disposing releases
	/// the handle only; the value lives on in whatever else refers to it.
	/// </summary>
	public class XBasicObject : DynamicObject, IDisposable
	{
		internal XBasicValue m_Value;
		protected bool m_ClearOnUnwrap;

		internal XBasicObject(XBasicValue Value)
		{
			m_Value = Value;
		}

		internal XBasicValue Value
		{
			get
			{
				if (m_Value == null) throw new ObjectDisposedException("XBasicObject");
				return m_Value;
			}
		}

		/// <summary>
		/// Maps a .NET value to the Xbasic type that holds it (the interpreter's type codes): every
		/// number becomes N (double), a character C (string), an XBasicObject its value.
		/// </summary>
		internal static object ToXbasic(object Item)
		{
			if (Item is XBasicObject) return ((XBasicObject)Item).Value;
			if (Item is char) return Item.ToString();
			if (Item is IConvertible && !(Item is Enum))
			{
				TypeCode Code = ((IConvertible)Item).GetTypeCode();
				if (Code >= TypeCode.SByte && Code <= TypeCode.Decimal) return Convert.ToDouble(Item);
			}
			return Item;
		}

		/// <summary>
		/// Maps an Xbasic value back to .NET: a dot variable or host instance gets a new handle.
		/// </summary>
		internal static object FromXbasic(object Item)
		{
			return Item is XBasicValue ? new XBasicObject((XBasicValue)Item) : Item;
		}

		public object GetMember(string Name)
		{
			object Result;
			if (!TryGetMember(new XBasicGetMemberBinder(Name), out Result))
				throw new XBasicErrorException("Property not found: " + Name);
			return Result;
		}

		public void SetMember(string Name, object Item)
		{
			TrySetMember(new XBasicSetMemberBinder(Name), Item);
		}

		public void DeleteMember(string Name)
		{
			TryDeleteMember(new XBasicDeleteMemberBinder(Name));
		}

		public object Invoke(string Method, params object[] Args)
		{
			object[] XbasicArgs = Array.ConvertAll(Args ?? new object[0], ToXbasic);
			return FromXbasic(Value.InvokeMethod(Method, XbasicArgs));
		}

		/// <summary>
		/// Marks the handle so that the interpreter clears it when it takes the value back.
		/// </summary>
		public void SetClearOnUnwrap(bool Clear)
		{
			m_ClearOnUnwrap = Clear;
		}

		/// <summary>
		/// Finds the value that holds the last part of a dotted path; Create makes the missing dot
		/// variables on the way.
		/// </summary>
		internal XBasicValue Parent(ref string Path, bool Create)
		{
			XBasicValue Current = Value;
			string[] Parts = Path.Split('.');
			for (int i = 0; i < Parts.Length - 1; i++)
			{
				object Next;
				if (!Current.Members.TryGetValue(Parts[i], out Next) || !(Next is XBasicValue))
				{
					if (!Create) return null;
					Next = new XBasicValue("P");
					Current.Members[Parts[i]] = Next;
				}
				Current = (XBasicValue)Next;
			}
			Path = Parts[Parts.Length - 1];
			return Current;
		}

		public override IEnumerable<string> GetDynamicMemberNames()
		{
			return new List<string>(Value.Members.Keys);
		}

		public override bool TryGetMember(GetMemberBinder Binder, out object Result)
		{
			Result = null;
			string Name = Binder.Name;
			XBasicValue Holder = Parent(ref Name, false);
			object Found;
			if (Holder == null || !Holder.Members.TryGetValue(Name, out Found)) return false;
			Result = FromXbasic(Found);
			return true;
		}

		public override bool TrySetMember(SetMemberBinder Binder, object Item)
		{
			string Name = Binder.Name;
			Parent(ref Name, true).Members[Name] = ToXbasic(Item);
			return true;
		}

		public override bool TryDeleteMember(DeleteMemberBinder Binder)
		{
			string Name = Binder.Name;
			XBasicValue Holder = Parent(ref Name, false);
			return Holder != null && Holder.Members.Remove(Name);
		}

		public override bool TryInvokeMember(InvokeMemberBinder Binder, object[] Args, out object Result)
		{
			Result = Invoke(Binder.Name, Args);
			return true;
		}

		public override bool TryGetIndex(GetIndexBinder Binder, object[] Indexes, out object Result)
		{
			return TryGetMember(new XBasicGetMemberBinder(Convert.ToString(Indexes[0])), out Result);
		}

		public override bool TrySetIndex(SetIndexBinder Binder, object[] Indexes, object Item)
		{
			return TrySetMember(new XBasicSetMemberBinder(Convert.ToString(Indexes[0])), Item);
		}

		public override bool TryDeleteIndex(DeleteIndexBinder Binder, object[] Indexes)
		{
			return TryDeleteMember(new XBasicDeleteMemberBinder(Convert.ToString(Indexes[0])));
		}

		public void Dispose()
		{
			m_Value = null;
		}
	}
}
