using Galderex.Common.BusinessObjects.BusinessRules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galderex.Common.BusinessObjects
{
    /// <summary>
    /// Base of the objects that carry business rules: Validate checks every rule and ErrorMessage
    /// lists the messages of the rules that failed.
    /// </summary>
    [Serializable]
    public abstract class BusinessObject
    {
        private readonly List<BusinessRule> _Rules = new List<BusinessRule>();
        private readonly List<string> _BrokenRules = new List<string>();

        public bool ErrorOccured { get; set; }

        public string ErrorMessage
        {
            get { return string.Join(Environment.NewLine, _BrokenRules); }
        }

        protected void AddRule(BusinessRule rule)
        {
            _Rules.Add(rule);
        }

        /// <summary>
        /// True when every rule holds; the failed rules' messages go to ErrorMessage.
        /// </summary>
        public bool Validate()
        {
            _BrokenRules.Clear();
            _BrokenRules.AddRange(_Rules.Where(r => !r.Validate(this)).Select(r => r.ErrorMessage));
            return _BrokenRules.Count == 0;
        }

        /// <summary>
        /// Raises the event with this object as sender.
        /// </summary>
        protected void RaiseEvent<T>(EventHandler<T> handler) where T : EventArgs, new()
        {
            if (handler != null)
                handler(this, new T());
        }
    }
}
