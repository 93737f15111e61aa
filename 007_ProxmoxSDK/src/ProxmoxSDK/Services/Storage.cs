using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ProxmoxVE
{
    public class StorageService
    {
        private readonly ProxmoxHttpClient _client;

        public StorageService(ProxmoxHttpClient client)
        {
            _client = client;
        }

        // Lists the storages of a node; content (e.g. "images", "iso") keeps only those that hold that content.
        public async Task<ApiResponse> ListStorages(string node, string content = null)
        {
            // With content null, the filter is dropped and every storage of the node is listed.
            return await _client.GetAsync($"/nodes/{node}/storage", new Dictionary<string, object>() { { "content", content } });
        }

        public async Task<ApiResponse> ListStorageContent(string node, string storage)
        {
            return await _client.GetAsync($"/nodes/{node}/storage/{storage}/content");
        }

        // volid is "storage:iso/name" or "storage:name": it is encoded as one path segment.
        public async Task<ApiResponse> DeleteStorageContent(string node, string storage, string volid)
        {
            return await _client.DeleteAsync($"/nodes/{node}/storage/{storage}/content/{Uri.EscapeDataString(volid)}");
        }

        // Uploads a local file (content "iso", "vztmpl" ...) to the storage; the reply holds the task UPID.
        public async Task<ApiResponse> UploadToStorage(string node, string storage, string content, string filePath, CancellationToken token = default)
        {
            // The upload code reads "filename" as a local path and sends only its file name in the
            // file part. "content" becomes a plain form field.
            var config = new Dictionary<string, object>()
            {
                { "content", content },
                { "filename", filePath }
            };

            // The upload uses a 30-minute timeout. token cancels only the reads and writes it is
            // passed to.
            return await _client.UploadToStorage_UsingHttpWebRequest($"/nodes/{node}/storage/{storage}/upload", config, token);
        }
    }
}
