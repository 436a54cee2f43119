/*
 * Holds one contact field as two layers: the value the contact set, and an optional UserSetData
 * override that remembers which contact value it was made against and can carry a proposed edit.
 * Value reads the override when present and the contact value otherwise. ShouldPrompt flags an
 * override made against an older contact value. AcceptUserSetData rebases the override onto the
 * current value, and OverrideUserSetData drops it. The Clone methods return new items and leave
 * this one unchanged.
 */
using System;

using Imps.Utils;

namespace Imps.Client.Core
{
	public class ContactInfoItem<T> : IDataCanProposed
	{
		private T _contactSet;
		private UserSetData<T> _userSet;

		public ContactInfoItem( T contactSet, UserSetData<T> userSet )
		{
			_contactSet = contactSet;
			_userSet = userSet;
		}

		public ContactInfoItem( T contactSet, T userSetValue )
		{
			_contactSet = contactSet;
			_userSet = new UserSetData<T>( contactSet, userSetValue );
		}
		
		public ContactInfoItem( T contactSet )
		{
			_contactSet = contactSet;
			_userSet = null;
		}

		public ContactInfoItem()
			:this(ReflectionHelper.GetDefaultValue<T>())
		{
		}

		public ContactInfoItem<T> CloneWithContactSetValue( T value )
		{
			// The new item shares this item's UserSetData instance, so a proposed edit made
			// through either item is seen by both.
			return new ContactInfoItem<T>( value, _userSet );
		}

		public ContactInfoItem<T> CloneWithUserSetValue( T value, T defVal )
		{
			// A user value equal to defVal counts as no override, e.g. value 0 with defVal 0 gives
			// an item whose HasUserSetData is false.
			if ( object.Equals( value, defVal ) )
				return new ContactInfoItem<T>( _contactSet );
			else
				return new ContactInfoItem<T>( _contactSet, value );
		}

		public ContactInfoItem<T> CloneWithUserSetValue( T value )
		{
			return new ContactInfoItem<T>( _contactSet, value );
		}

		public ContactInfoItem<T> CloneWithNoUserSetValue()
		{
			return new ContactInfoItem<T>( _contactSet );
		}

		internal UserSetData<T> UserSetData
		{
			get { return _userSet; }
		}

		public T UserSetDataProposedValue
		{
			get
			{
				// With no override this returns default(T), not the contact value, unlike Value.
				return _userSet != null ? _userSet.Value : ReflectionHelper.GetDefaultValue<T>();
			}
			set
			{
				// Creates the override on demand, recorded against the current contact value with
				// a default user value, so the proposal has somewhere to be stored.
				if ( _userSet == null )
					_userSet = new UserSetData<T>( _contactSet, ReflectionHelper.GetDefaultValue<T>() );
				_userSet.ProposedValue = value;
			}
		}

		public T ContactSetData
		{
			get { return _contactSet; }
		}

		public T Value
		{
			get
			{
				return _userSet != null ? _userSet.Value : _contactSet;
			}
			set
			{
				// Needs an existing override, because the internal property is null when
				// HasUserSetData is false and no record is created here.
				UserSetData.ProposedValue = value;
			}
		}

		public bool HasUserSetData
		{
			get { return null != _userSet; }
		}

		public bool ShouldPrompt
		{
			get
			{
				// True only when an override exists and the contact value it was based on no
				// longer matches, e.g. an override made when the contact set "A" prompts once the
				// contact value is "B".
				return _userSet != null && !object.Equals( _userSet.ContactSetValue, _contactSet );
			}
		}

		public void OverrideUserSetData()
		{
			_userSet = null;
		}

		public void AcceptUserSetData()
		{
			// Keeps the user's value but marks it as made against the current contact value, so
			// ShouldPrompt becomes false.
			if ( _userSet != null )
				_userSet.ContactSetValue = _contactSet;
		}

		public void ModifyUserSetData( T val )
		{
			_userSet = new UserSetData<T>( _contactSet, val );
		}

		public void ModifyProposedUserSetData( T val )
		{
			UserSetData.ProposedValue = val;
		}

		public static explicit operator ContactInfoItem<T>( T value )
		{
			return new ContactInfoItem<T>( value );
		}

		public static implicit operator T( ContactInfoItem<T> value )
		{
			return value.Value;
		}

		public override bool Equals( object other )
		{
			if ( other is ContactInfoItem<T> )
				return this.Equals( (ContactInfoItem<T>)other );

			return ( other is T ) && object.Equals( this.Value, (T)other );
		}

		public bool Equals( ContactInfoItem<T> val )
		{
			if ( val == null )
				return false;

			return object.Equals( this._contactSet, val._contactSet ) && object.Equals( this._userSet, val._userSet );
		}

		public override int GetHashCode()
		{
			// The contact and override hashes are combined with bitwise AND, e.g. 6 & 3 gives 2,
			// and a null contact value counts as zero.
			int hash = _contactSet != null ? _contactSet.GetHashCode() : 0;
			if ( this._userSet != null )
				hash = hash & this._userSet.GetHashCode();

			return hash;
		}

		public override string ToString()
		{
			if ( object.Equals( null, Value ) )
				return string.Empty;
			return Value.ToString();
		}

		#region IDataCanProposed Members

		public bool HasProposedValue
		{
			// Proposals live only in the override, so an item without one never reports a proposed
			// value.
			get { return _userSet != null && _userSet.HasProposedValue; }
		}

		public void RemoveProposedValue()
		{
			if ( _userSet != null )
				_userSet.RemoveProposedValue();
		}

		public object ProposedValue
		{
			get 
			{ 
				if ( _userSet != null && _userSet != null ) 
					return _userSet.ProposedValue;
				else
					return null;
			}
		}

		#endregion
	}
}
