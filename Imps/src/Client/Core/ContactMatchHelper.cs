/*
 * Filters a user's contacts by a lowercased keyword and remembers the last keyword and result.
 * When a new keyword extends the previous one, it is matched against the previous result instead
 * of the whole contact list. Clear, ClearKeyWord and ClearResult reset what is remembered.
 */
using System;

namespace Imps.Client.Core
{
	public class ContactMatchHelper
	{
		ContactCollection _lastResult;
		string _lastKeyWord;
		User _user;

		public ContactMatchHelper(User user)
		{
			_user = user;
			_lastResult = new ContactCollection();
		}

		/// <summary>
		/// Searches only the cached result, and only when that result is non-empty and the new
		/// keyword starts with the cached one. For example, after "ab", typing "abc" searches just
		/// the "ab" matches.
		/// </summary>
		public ContactCollection GetMatchContacts(string keyWord)
		{
			keyWord = keyWord.ToLower();

			if(_lastResult.Count > 0
				&& !string.IsNullOrEmpty(_lastKeyWord)
				&& keyWord.StartsWith(_lastKeyWord))
			{
				return GetMatchContacts(_lastResult, keyWord);
			}
			else
			{
				return GetMatchContacts(_user.ContactList.Contacts, keyWord);
			}
		}

		public ContactCollection GetMatchContacts(ContactCollection contacts, string keyWord)
		{
			ContactCollection results = new ContactCollection();
			
			if(contacts == null || contacts.Count == 0)
			{
				return	results;
			}
			//返回全部；
			if (string.IsNullOrEmpty(keyWord))
				return contacts;


			keyWord = keyWord.ToLower();
			
			if(_lastResult.Count > 0 && !string.IsNullOrEmpty(_lastKeyWord) 
				&& keyWord.StartsWith(_lastKeyWord))
			{
				// Reached through the recursive call below, where _lastKeyWord already equals
				// keyWord. This branch then filters the given collection directly instead of
				// recursing again.
				if(_lastKeyWord.CompareTo(keyWord) == 0)
				{
					_lastKeyWord = string.Empty;
					foreach(Contact contact in contacts)
					{
						// The Contains check keeps a contact that appears twice in the input from
						// appearing twice in the result.
						if(!results.Contains(contact) 
							&& contact.MatchSearch(keyWord))
						{
							results.Add(contact);
						}
					}
				}
				else
				{
					_lastKeyWord = keyWord;
					results = GetMatchContacts(_lastResult, keyWord);
				}
			}
			else
			{
				foreach(Contact contact in contacts)
				{
							
					if(!results.Contains(contact) 
						&& contact.MatchSearch(keyWord))
					{
						results.Add(contact);
					}
				}
			}
		
			_lastKeyWord = keyWord;
			_lastResult = results;
			results.Sorted = true;
			
			return results;
		}

		public void Clear()
		{
			ClearKeyWord();
			ClearResult();
		}

		internal void ClearKeyWord()
		{
			_lastKeyWord = string.Empty;
		}

		internal void ClearResult()
		{
			_lastResult = new ContactCollection();
		}
	}
}
