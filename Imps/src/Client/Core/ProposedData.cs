/*
 * Tracks a committed original value and an optional proposed replacement, both boxed as object so
 * that a null proposal means none has been made. Value reads the proposal when there is one and
 * the original otherwise, and RemoveProposedValue discards the proposal. The conversions let
 * callers build an instance from a plain value and read it back as T.
 */
using System;

using Imps.Utils;

namespace Imps.Client.Core
{
	public class ProposedData<T> : IDataCanProposed
	{
		object _proposed;
		object _original;

		public ProposedData()
		{
			this._original = ReflectionHelper.GetDefaultValue<T>();
		}

		public ProposedData(T val)
		{
			this._original = val;
		}

		public T OriginalValue
		{
			get { return (T)_original; }
		}

		public T ProposedValue
		{
			// With no proposal this yields default(T) rather than the original.
			get { return (T)(_proposed ?? ReflectionHelper.GetDefaultValue<T>()); }
			set { _proposed = value; }
		}

		public T Value
		{
			get { return (T)(_proposed ?? _original); }
			set { _proposed = value; }
		}

		public bool HasProposedValue
		{
			get
			{
				// A proposal equal to the original doesn't count, e.g. original "a" with proposal
				// "a" gives false. For value types a proposed 0 is still a non-null boxed value,
				// so it counts whenever it differs from the original.
				return _proposed != null && !object.Equals(_proposed, _original);
			}
		}

		public void RemoveProposedValue()
		{
			_proposed = null;
		}

		#region IDataCanProposed Members

		object IDataCanProposed.ProposedValue
		{
			get { return ProposedValue; }
		}

		#endregion

		public static explicit operator ProposedData<T>(T value)
		{
			return new ProposedData<T>(value);
		}
		
		public static implicit operator T(ProposedData<T> value)
		{
			return value.Value;
		}

		public override bool Equals(object other)
		{
			if (other is ProposedData<T>)
				return this.Equals((ProposedData<T>)other);

			return (other is T) && object.Equals(this.Value, (T)other);
		}

		public bool Equals(ProposedData<T> val)
		{
			if (val == null)
				return false;

			// Equal only when both the original and the proposal match, so two instances with the
			// same Value can still differ.
			return object.Equals(this._original, val._original) && object.Equals(this._proposed, val._proposed);
		}

		public override int GetHashCode()
		{
			// A null original hashes as zero, e.g. a ProposedData<string> loaded from a null
			// string.
			int hash = (this._original != null) ? this._original.GetHashCode() : 0;
			if (this._proposed != null)
				hash = hash & this._proposed.GetHashCode();

			return hash;
		}

		public override string ToString()
		{
			if (object.Equals(null, Value))
				return string.Empty;
			return Value.ToString();
		}
	}
}
