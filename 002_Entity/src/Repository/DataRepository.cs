/*
 * Abstract repository base: subclasses supply loading all entities, loading by criteria, single
 * upload and single delete, and this class builds the rest on those. Upload without an UploadType
 * uses UploadType.Update. List upload and list delete call the single-entity form once per item.
 */
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Common.Repository {
    public abstract class DataRepository : IRepository {
        public virtual string Connection { get; protected set; }

        #region IRepository Members

        /// <summary>
        /// Looks up by a string parameter named Id; zero matches return default(T), and more than
        /// one throws DuplicateDataIdException.
        /// </summary>
        public virtual T Load<T>(string uniqueId) where T : IDataEntity {
            var criteria = new DataCriteria(new TypedDataParameter<string>("Id") { TypedValue = uniqueId });

            var data = Load<T>(criteria).ToList();
            if (data.Count > 1)
                throw new DuplicateDataIdException();

            return data.FirstOrDefault();
        }

        public abstract IEnumerable<T> Load<T>() where T : IDataEntity;

        public abstract IEnumerable<T> Load<T>(IDataCriteria criteria) where T : IDataEntity;

        public virtual void Upload<T>(T dataEntity) where T : IDataEntity {
            Upload(dataEntity, UploadType.Update);
        }

        public abstract void Upload<T>(T dataEntity, UploadType uploadType) where T : IDataEntity;

        public virtual void Upload<T>(IEnumerable<T> dataEntityList) where T : IDataEntity
        {
            Upload(dataEntityList, UploadType.Update);
        }

        public virtual void Upload<T>(IEnumerable<T> dataEntityList, UploadType uploadType) where T : IDataEntity {
            // Items are handled one at a time in order; an exception stops the loop and leaves the
            // earlier items already written.
            foreach (var dataEntity in dataEntityList) {
                Upload(dataEntity, uploadType);
            }
        }

        public abstract void Delete<T>(T dataEntity) where T : IDataEntity;

        public virtual void Delete<T>(IEnumerable<T> dataEntityList) where T : IDataEntity {
            foreach (var dataEntity in dataEntityList) {
                Delete(dataEntity);
            }
        }

        #endregion IRepository Members
    }
}
