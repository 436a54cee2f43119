/*
 * Holds one page of a group search: the groups found, the page size and the total number of hits.
 * The values are only set and read here, and nothing checks that Result.Count, PageSize and
 * TotalCount agree.
 */
namespace Imps.Client.Core
{
    using System.Collections.Generic;

    public class PersonalGroupSearchResult
    {
        /// <summary>
        /// Null until assigned, since no constructor creates the list.
        /// </summary>
        private List<PersonalGroup> _result;
        private int _pageSize;
        private int _totalCount;

        public List<PersonalGroup> Result
        {
            get
            {
                return this._result;
            }
            set
            {
                this._result = value;
            }
        }

        public int PageSize
        {
            get
            {
                return this._pageSize;
            }
            set
            {
                this._pageSize = value;
            }
        }

        public int TotalCount
        {
            get
            {
                return this._totalCount;
            }
            set
            {
                this._totalCount = value;
            }
        }
    }
}
