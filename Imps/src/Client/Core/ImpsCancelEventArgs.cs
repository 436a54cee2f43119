/*
 * Event arguments that let handlers veto an action, either by setting Cancel or by adding reasons
 * and questions, with an optional callback per question. BeforeMainPresenceChangeEventArgs adds
 * the MainPresence value given at construction.
 */
using System;
using System.Collections.Generic;
using Imps.Common;

namespace Imps.Client.Core
{
    public class ImpsCancelEventArgs : EventArgs
    {
        private bool _cancel;
        private List<string> _cancelQuestions;
        private List<string> _cancelReasons;
        private List<ImpsCancelOperationDelegate> _cancelOperations;

        public ImpsCancelEventArgs()
        {
            _cancel = false;
            _cancelQuestions = new List<string>();
            _cancelReasons = new List<string>();
            _cancelOperations = new List<ImpsCancelOperationDelegate>();
        }

        public bool Cancel
        {
            // Reads true as soon as any reason or question has been added, even if Cancel was
            // never set.
            get { return _cancel || CancelQuestions.Count > 0 || CancelReasons.Count > 0; }
            set
            {
                // Only true can be assigned and false throws, so a veto cannot be withdrawn
                // through this setter.
                if (!value)
                    throw new ArgumentException();
                _cancel = value;
            }
        }

        public ICollection<string> CancelQuestions
        {
            get { return _cancelQuestions; }
        }

        public ICollection<string> CancelReasons
        {
            get { return _cancelReasons; }
        }

        public ICollection<ImpsCancelOperationDelegate> CancelOperations
        {
            get { return _cancelOperations; }
        }

        public void AddCancelReason(string reason)
        {
            _cancelReasons.Add(reason);
        }

        public void AddCancelQuestion(string question)
        {
            _cancelQuestions.Add(question);
        }

        /// <summary>
        /// The callback list grows only through this overload. Its entries therefore line up with
        /// the questions only when every question is added this way.
        /// </summary>
        public void AddCancelQuestion(string question, ImpsCancelOperationDelegate operationCallBack)
        {
            _cancelQuestions.Add(question);
            _cancelOperations.Add(operationCallBack);
        }
    }

    public class BeforeMainPresenceChangeEventArgs : ImpsCancelEventArgs
    {
        private MainPresence _presence;

        public BeforeMainPresenceChangeEventArgs(MainPresence presence)
        {
            _presence = presence;
        }

        public MainPresence Presence
        {
            get { return _presence; }
        }
    }
}
