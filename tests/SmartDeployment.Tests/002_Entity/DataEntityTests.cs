using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Repository;
using Xunit;

namespace SmartDeployment.Tests.Entity
{
    public class Host : DataEntity
    {
        [DataId]
        public string Name { get; set; }

        [DataId]
        public int Cluster { get; set; }

        public string Address { get; set; }
    }

    public class Unnamed : DataEntity
    {
        public string Name { get; set; }
    }

    public class Dated : DataEntity
    {
        [DataId]
        public DateTime When { get; set; }
    }

    /// <summary>An in-memory repository, keyed by entity Id.</summary>
    public class MemoryRepository : DataRepository
    {
        public readonly Dictionary<string, IDataEntity> Items = new Dictionary<string, IDataEntity>();
        public readonly List<UploadType> Uploads = new List<UploadType>();

        public override IEnumerable<T> Load<T>() => Items.Values.OfType<T>();

        public override IEnumerable<T> Load<T>(IDataCriteria criteria) =>
            Load<T>().Where(e => criteria.ParameterList.All(p => p.Name == "Id" && Equals(p.Value, e.Id)));

        public override void Upload<T>(T dataEntity, UploadType uploadType)
        {
            Uploads.Add(uploadType);
            Items[dataEntity.Id] = dataEntity;
        }

        public override void Delete<T>(T dataEntity) => Items.Remove(dataEntity.Id);
    }

    public class DataEntityTests
    {
        [Fact]
        public void IdJoinsDataIdPropertiesByName()
        {
            Assert.Equal("7|node1", new Host { Name = "node1", Cluster = 7, Address = "127.0.0.1" }.Id);
        }

        [Fact]
        public void EntityWithoutDataIdHasNoId()
        {
            var exception = Assert.Throws<IdNotFoundException>(() => new Unnamed { Name = "x" }.Id);
            Assert.StartsWith("Unable to find data using id '", exception.Message);
        }

        [Fact]
        public void DataIdOfUnsupportedTypeIsRefused()
        {
            Assert.Throws<NotSupportedException>(() => new Dated { When = DateTime.Now }.Id);
        }

        [Fact]
        public void RepositoryLoadsUploadsAndDeletes()
        {
            var repository = new MemoryRepository();
            var node1 = new Host { Name = "node1", Cluster = 1 };
            var node2 = new Host { Name = "node2", Cluster = 1 };

            repository.Upload(new[] { node1, node2 });
            repository.Upload(node1);

            Assert.Equal(new[] { UploadType.Update, UploadType.Update, UploadType.Update }, repository.Uploads);
            Assert.Same(node2, repository.Load<Host>("1|node2"));
            Assert.Null(repository.Load<Host>("1|node3"));

            repository.Delete(new[] { node1 });
            Assert.Equal(new[] { node2 }, repository.Load<Host>());
        }
    }
}
