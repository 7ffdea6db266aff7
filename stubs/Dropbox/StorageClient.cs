// Stand-in for the cloud-storage service's .NET client library and for the service behind it,
// which cannot be reached from here. It holds only what CloudSystem.Dropbox calls and keeps the
// service's files under one local folder (WELLETRA_STORAGE_ROOT, by default a "welletra-storage"
// folder under the temp path). Every folder directly under it is a shared folder that every
// account sees. Nobody is there to approve a request token, so each one is approved at once for
// the account named by WELLETRA_STORAGE_ACCOUNT and WELLETRA_STORAGE_NAME; the settings are read
// at each use. The tokens the service issued are kept in the file ".tokens" in that folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CloudStorage
{
    public class StorageToken
    {
        public string Token { get; set; }
        public string Secret { get; set; }
    }

    public class StorageAccount
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public class StorageFolder
    {
        /// <summary>
        /// The folder's path in the service, e.g. "/Team".
        /// </summary>
        public string Path { get; set; }
        public bool IsShared { get; set; }
    }

    /// <summary>
    /// Thrown when the service refuses a request.
    /// </summary>
    public class StorageException : Exception
    {
        public StorageException(string message) : base(message) { }
    }

    public class StorageClient
    {
        private const string RequestKind = "request";
        private const string AccessKind = "access";
        private readonly StorageToken accessToken;

        /// <summary>
        /// A client that has no access token yet, for the authorization steps.
        /// </summary>
        public StorageClient() { }

        public StorageClient(StorageToken accessToken)
        {
            this.accessToken = accessToken;
        }

        public StorageToken GetRequestToken()
        {
            string email = Environment.GetEnvironmentVariable("WELLETRA_STORAGE_ACCOUNT") ?? Environment.UserName + "@localhost";
            string name = Environment.GetEnvironmentVariable("WELLETRA_STORAGE_NAME") ?? Environment.UserName;
            return AddToken(RequestKind, email, name);
        }

        public string GetAuthorizeUrl(StorageToken requestToken)
        {
            return new Uri(Root()).AbsoluteUri + "?token=" + requestToken.Token;
        }

        /// <summary>
        /// Trades an approved request token, once, for an access token of the same account.
        /// </summary>
        public StorageToken GetAccessToken(StorageToken requestToken)
        {
            string[] entry = FindToken(RequestKind, requestToken);
            File.WriteAllLines(TokenFile(), File.ReadAllLines(TokenFile()).Where(line => line != string.Join("\t", entry)));
            return AddToken(AccessKind, entry[3], entry[4]);
        }

        public StorageAccount GetAccountInfo()
        {
            string[] entry = FindToken(AccessKind, accessToken);
            return new StorageAccount { Email = entry[3], DisplayName = entry[4] };
        }

        /// <summary>
        /// The folders directly inside path, ordered by name.
        /// </summary>
        public List<StorageFolder> ListFolders(string path)
        {
            FindToken(AccessKind, accessToken);
            string parent = path.TrimEnd('/');
            return Directory.GetDirectories(LocalPath(path))
                .Select(dir => new StorageFolder { Path = parent + "/" + Path.GetFileName(dir), IsShared = parent.Length == 0 })
                .OrderBy(folder => folder.Path, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// The file's content, or null when there is no such file.
        /// </summary>
        public byte[] ReadFile(string path)
        {
            FindToken(AccessKind, accessToken);
            string file = LocalPath(path);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public void WriteFile(string path, byte[] data)
        {
            FindToken(AccessKind, accessToken);
            File.WriteAllBytes(LocalPath(path), data);
        }

        private static string Root()
        {
            string root = Environment.GetEnvironmentVariable("WELLETRA_STORAGE_ROOT") ?? Path.Combine(Path.GetTempPath(), "welletra-storage");
            Directory.CreateDirectory(root);
            return root;
        }

        private static string LocalPath(string path)
        {
            return Path.Combine(Root(), path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        private static string TokenFile()
        {
            return Path.Combine(Root(), ".tokens");
        }

        /// <summary>
        /// Each line of the token file: kind, token, secret, account address, account name.
        /// </summary>
        private static StorageToken AddToken(string kind, string email, string name)
        {
            StorageToken token = new StorageToken { Token = Guid.NewGuid().ToString("N"), Secret = Guid.NewGuid().ToString("N") };
            File.AppendAllLines(TokenFile(), new[] { string.Join("\t", kind, token.Token, token.Secret, email, name) });
            return token;
        }

        private static string[] FindToken(string kind, StorageToken token)
        {
            if (token != null && File.Exists(TokenFile()))
            {
                foreach (string line in File.ReadAllLines(TokenFile()))
                {
                    string[] entry = line.Split('\t');
                    if (entry[0] == kind && entry[1] == token.Token && entry[2] == token.Secret)
                    {
                        return entry;
                    }
                }
            }
            throw new StorageException("The " + kind + " token is not valid.");
        }
    }
}
