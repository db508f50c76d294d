/*
 * Holds one filter rule for CommandFunc: the property path to test, the comparison name kept in
 * propertyType, the value to compare with, and qureyType choosing and or or joining.
 */
namespace CALVADOR.FrameWork.Query
{
    public class FilterField
    {
        private string name;
        /// <summary>
        /// field property name
        /// </summary>
        public string propertyName
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// The boxed value's runtime type must be assignable to the target property's type for
        /// CommandFunc to build its constant.
        /// </summary>
        private object value;
        /// <summary>
        /// property value
        /// </summary>
        public object propertyValue
        {
            get { return this.value; }
            set { this.value = value; }
        }

        private string type;
        /// <summary>
        /// PropertyType 需要分配的Linq查询语句 contains startswith endswith greater less greaterorequal lessorequal equal
        /// </summary>
        public string propertyType
        {
            get { return this.type; }
            set { this.type = value; }
        }

        private string queryType;
        /// <summary>
        /// and / or
        /// </summary>
        public string qureyType
        {
            get { return this.queryType; }
            set { this.queryType = value; }
        }
    }
}
