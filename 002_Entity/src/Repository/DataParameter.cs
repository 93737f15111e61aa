/*
 * Named, untyped criteria value; the name is set at construction and only subclasses can change
 * it.
 */
namespace EvveVex.SmartDeployment.Common.Repository {
    public class DataParameter : IDataParameter {
        public DataParameter(string name) {
            Name = name;
        }

        #region IDataParameter Members

        public string Name { get; protected set; }

        public virtual object Value { get; set; }

        #endregion IDataParameter Members
    }
}
