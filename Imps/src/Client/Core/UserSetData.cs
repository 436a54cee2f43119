/*
 * Pairs the user's own value for a field, held in a ProposedData, with the contact value that was
 * current when the user set it. The ProposedData is created on first use through Data, so reading
 * or writing Value, OriginalValue or ProposedValue creates it. HasProposedValue,
 * RemoveProposedValue and the interface ProposedValue check for null and leave it absent.
 */
using System;

using Imps.Utils;

namespace Imps.Client.Core
{
	public class UserSetData<T> : IDataCanProposed
	{
		private T _contactSet;
		private ProposedData<T> _data;

		private ProposedData<T> Data
		{
			get
			{
				// When the record was built with only a contact value, the data is created here
				// with a default(T) original.
				if (this._data == null)
					this._data = new ProposedData<T>();
				return this._data;
			}
		}

		public T OriginalValue
		{
			get { return Data.OriginalValue; }
		}

		public T ProposedValue
		{
			get { return Data.ProposedValue; }
			set { Data.ProposedValue = value; }
		}

		public T Value
		{
			get { return Data.Value; }
			set { Data.Value = value; }
		}

		public T ContactSetValue
		{
			get { return _contactSet; }
			// Changed by ContactInfoItem.AcceptUserSetData to rebase the user's value onto a newer
			// contact value.
			internal set { _contactSet = value; }
		}

		public UserSetData( T contactSetValue )
		{
			this._contactSet = contactSetValue;
			this._data = null;
		}

		public UserSetData( T contactSetValue, T value )
		{
			this._contactSet = contactSetValue;
			this._data = new ProposedData<T>( value );
		}

		public static explicit operator UserSetData<T>( T value )
		{
			// Converting a plain value records it as both the contact value and the user's value.
			return new UserSetData<T>( value, value );
		}

		public static implicit operator T( UserSetData<T> value )
		{
			return value.Value;
		}

		public override bool Equals( object other )
		{
			if ( other is UserSetData<T> )
				return this.Equals( (UserSetData<T>)other );

			return ( other is T ) && object.Equals( this.Value, (T)other );
		}

		public bool Equals( UserSetData<T> val )
		{
			if ( val == null )
				return false;

			// A record that never created its data equals only another record that also has none,
			// even though both would read default(T).
			return object.Equals( this._contactSet, val._contactSet ) && object.Equals( this._data, val._data );
		}

		public override int GetHashCode()
		{
			// A null contact-set value hashes as zero.
			int hash = _contactSet != null ? _contactSet.GetHashCode() : 0;
			if ( this._data != null )
				hash = hash & this._data.GetHashCode();

			return hash;
		}

		public override string ToString()
		{
			if ( object.Equals( null, Value ) )
				return string.Empty;
			return Value.ToString();
		}

		public bool HasProposedValue
		{
			get { return _data != null && _data.HasProposedValue; }
		}

		public void RemoveProposedValue()
		{
			if ( _data != null )
				_data.RemoveProposedValue();
		}

		#region IDataCanProposed Members

		object IDataCanProposed.ProposedValue
		{
			get 
			{ 
				if ( _data != null && _data != null ) 
					return _data.ProposedValue;
				else
					return null;
			}
		}

		#endregion
	}
}
