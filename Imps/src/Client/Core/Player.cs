/*
 * Models a message participant identified by URI, with a display name, a kind and a
 * per-participant delivery status, plus a list type for groups of participants. Equality and
 * hashing rest on the URI alone. List lookups therefore match participants regardless of name,
 * kind or status.
 */
using System;
using System.Collections.Generic;
namespace Imps.Client.Core
{
    public class PlayerCollection : List<Player>
    {
        public PlayerCollection() { }
        private Dictionary<Player, MessageStatus> _collection = new Dictionary<Player, MessageStatus>();

        /// <summary>
        /// Joins member names with semicolons, so players named A and B give "A;B". An empty list
        /// gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (this.Count != 0)
            {
                string[] s = new string[this.Count];
                for (int i = 0; i < this.Count; i++)
                {
                    s[i] = this[i].Name;
                }
                return string.Join(";", s);
            }
            else
                return string.Empty;
        }
    }

    public class Player
    {
        string _uri;
        private Player() { }
        public Player(string uri, string friendlyName, PlayerType type) : this(uri, friendlyName, type, MessageStatus.Unknow) { }
        public Player(string uri, string friendlyName, PlayerType type, MessageStatus status)
        {
            this._uri = uri;
            this._type = type;
            this._name = friendlyName;
            this._status = status;
        }

        public string Uri { get { return this._uri; } }
        static Player _systemPlayer;
        /// <summary>
        /// Created on first access and then reused, so every caller shares one System-kind instance
        /// and its mutable Status.
        /// </summary>
        public static Player SYSTEM { get { if (_systemPlayer == null)_systemPlayer = new Player("0", "系统", PlayerType.System); return _systemPlayer; } }
        PlayerType _type;
        string _name;
        public string Name { get { return this._name; } }
        MessageStatus _status;
        public MessageStatus Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
            }
        }
        public PlayerType Type
        {
            get 
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        /// <summary>
        /// Compares only URIs; a null argument or one that is not a Player is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Player player = obj as Player;
            return player == null ? false : player.Uri == this.Uri;
        }
        /// <summary>
        /// Hashes the URI to stay consistent with Equals. A Player built with a null URI throws
        /// here when used as a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return this._uri.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
