/*
 * Holds a user, a BUser, an entity name and condition JSON. The condition helpers return an empty
 * string for every input, and the parameterless parse forwards ConditionJson.
 */
using JALDERO.DBModule;
using JALDERO.DBModule.Sys;
using JALDERO.SysEntity;
using JALDERO.Common;

namespace JALDERO.Bussiness.Sys
{
    public class DataBussiness : BaseBussnies
    {
        internal SysUser User { get; set; }
        internal BUser bUser { get; set; }
        public string Entity { get; set; }
        public string ConditionJson { get; set; }

        /// <summary>
        /// Returns a new object, so none of this instance's properties carry over.
        /// </summary>
        public DataBussiness CreateInstance()
        {
            return new DataBussiness();
        }

        private string ParseJsonToConditionString(string json)
        {
            return "";
        }


        private string ParseJsonToConditionString()
        {
            return ParseJsonToConditionString(this.ConditionJson);
        }

        private string GetQuickConditionString(string keyword)
        {
            return "";
        }
        
    }

}
