/*
 * Declares a generic storage contract for IDataEntity types: load all, one by unique id, or those
 * matching a criteria object, and upload or delete single entities or sequences, with UploadType
 * choosing insert or update.
 */
using EvveVex.SmartDeployment.Common.Entity;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace EvveVex.SmartDeployment.Common.Repository
{
    public interface IRepository
    {

        string Connection { get; }

        IEnumerable<T> Load<T>() where T : IDataEntity;

        T Load<T>(string uniqueId) where T : IDataEntity;

        IEnumerable<T> Load<T>(IDataCriteria dataCiteria) where T : IDataEntity;

        /// <summary>
        /// Overloads without an UploadType leave the choice between insert and update to the
        /// implementation.
        /// </summary>
        void Upload<T>(T dataEntity) where T : IDataEntity;

        void Upload<T>(T dataEntity, UploadType uploadType) where T : IDataEntity;

        void Upload<T>(IEnumerable<T> dataEntityList) where T : IDataEntity;

        void Upload<T>(IEnumerable<T> dataEntityList, UploadType uploadType) where T : IDataEntity;

        void Delete<T>(T dataEntity) where T : IDataEntity;

        void Delete<T>(IEnumerable<T> dataEntityList) where T : IDataEntity;
    }

    public interface ITypedDataParameter<T> : IDataParameter
    {
        T TypedValue { get; set; }
    }

    public enum UploadType
    {
        Insert,
        Update
    }
}
