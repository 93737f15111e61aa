/*
 * Supplies a base entity whose Id is computed from its DataId-marked properties through
 * Extention.GetId and then cached, unless a value is assigned. LockEntity blocks later assignment.
 */
#region Usings

using System;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Attribute for managing Id.
    /// </summary>
    public class DataIdAttribute : Attribute
    {
        public DataIdAttribute()
        {
        }
    }

    /// <summary>
    /// Base class for an entity.
    /// </summary>
    public abstract class DataEntity : IDataEntity
    {
        const char IdDelimiter = '|';
        string _id;

        bool _entityLocked;

        protected DataEntity()
        {
        }

        /// <summary>
        /// Gets or sets Id of the entity.
        /// </summary>
        public virtual string Id
        {
            get
            {
                // Recomputation happens only while the cached value is null or empty, so after the
                // first non-empty result, changes to the key properties no longer alter Id.
                if (String.IsNullOrEmpty(_id))
                {
                    _id = GetId();
                }
                return _id;
            }
            set
            {
                // Assigning null, or assigning anything after LockEntity, throws
                // NotSupportedException.
                if (_entityLocked || value == null)
                {
                    throw new NotSupportedException();
                }
                _id = value;
            }
        }

        public virtual string GetId()
        {
            return Extention.GetId(this);
        }

        public virtual IDataEntity LockEntity()
        {
            _entityLocked = true;
            return this;
        }
    }
}
