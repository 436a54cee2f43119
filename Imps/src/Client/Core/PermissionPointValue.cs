/*
 * Pairs a permission point with its stored value and its resolved result. Value holds the original
 * and any proposed data; FinalValue is written by PermissionManager.CalcContactFinalPointValue.
 */
using Imps.Common.Permission;

namespace Imps.Client.Core
{
    public class PermissionPointValue
    {
        PermissionPoint _point;
        ProposedData<int> _value;
        int _finalValue;

        public PermissionPointValue(PermissionPoint point)
        {
            _point = point;
        }

        public PermissionPoint PermissionPoint
        {
            get { return _point; }
        }

        public ProposedData<int> Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public int FinalValue
        {
            get { return _finalValue; }
            set { _finalValue = value; }
        }

        /// <summary>
        /// 获取当前的有效值。而当前的有效值是，如果有新设置值，则是新设置值，否则是final值
        /// </summary>
        public int ProposedOrFinalValue
        {
            get
            {
                if (Value != null && Value.HasProposedValue)
                    return Value.ProposedValue;

                return _finalValue;
            }
        }
        /// <summary>
        /// Example: with FinalValue 2 and no proposal, proposing 2 returns at once. Proposing 1
        /// with a null Value creates one from -1 and records 1 as the proposed value.
        /// </summary>
        public void SetProposedValueSafely(int proposedVal)
        {
            if (this.ProposedOrFinalValue == proposedVal)
                return;

            if (this.Value == null)
                Value = new ProposedData<int>(-1);

            this.Value.ProposedValue = proposedVal;
        }
    }
}
