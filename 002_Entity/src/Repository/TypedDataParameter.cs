/*
 * Typed view of DataParameter.Value: the setter stores into Value and the getter casts back, so a
 * value of another type throws InvalidCastException.
 */
namespace EvveVex.SmartDeployment.Common.Repository
{
    public class TypedDataParameter<T> : DataParameter, ITypedDataParameter<T>
    {
        public TypedDataParameter(string name)
            : base(name)
        {
        }

        #region ITypedDataParameter<T> Members

        public virtual T TypedValue
        {
            get { return (T)Value; }
            set { Value = value; }
        }

        #endregion
    }
}
