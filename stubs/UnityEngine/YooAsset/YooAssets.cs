// Stand-in for YooAsset's entry points (YooAssets, play-mode parameters, file-system parameters, IRemoteServices).
// A package is a plain folder served over HTTP (see ResourcePackage.cs for the layout).
using System;
using System.Collections.Generic;

namespace YooAsset
{
    public enum EOperationStatus { None, Processing, Succeed, Failed }

    public interface IRemoteServices
    {
        string GetRemoteMainURL(string fileName);
        string GetRemoteFallbackURL(string fileName);
    }

    public class FileSystemParameters
    {
        /// <summary>Local folder of a shipped (built-in) copy of the package, or null.</summary>
        internal string m_BuildinRoot;
        internal IRemoteServices m_RemoteServices;

        /// <summary>The built-in copy lives in StreamingAssets/&lt;PackageName&gt;/ (filled in by the package).</summary>
        public static FileSystemParameters CreateDefaultBuildinFileSystemParameters()
        {
            return new FileSystemParameters { m_BuildinRoot = UnityEngine.Application.streamingAssetsPath };
        }

        public static FileSystemParameters CreateDefaultCacheFileSystemParameters(IRemoteServices remoteServices)
        {
            return new FileSystemParameters { m_RemoteServices = remoteServices };
        }
    }

    public abstract class InitializeParameters { }

    public class HostPlayModeParameters : InitializeParameters
    {
        public FileSystemParameters BuildinFileSystemParameters;
        public FileSystemParameters CacheFileSystemParameters;
    }

    public static class YooAssets
    {
        static readonly Dictionary<string, ResourcePackage> s_Packages = new Dictionary<string, ResourcePackage>();

        public static bool Initialized { get; private set; }

        public static void Initialize() { Initialized = true; }

        public static ResourcePackage CreatePackage(string packageName)
        {
            if (!Initialized) throw new InvalidOperationException("YooAssets is not initialized");
            if (s_Packages.ContainsKey(packageName)) throw new InvalidOperationException("Package " + packageName + " already exists");
            var p = new ResourcePackage(packageName);
            s_Packages[packageName] = p;
            return p;
        }

        public static ResourcePackage TryGetPackage(string packageName)
        {
            s_Packages.TryGetValue(packageName, out var p);
            return p;
        }

        public static void RemovePackage(ResourcePackage package)
        {
            if (package != null && TryGetPackage(package.m_Name) == package) s_Packages.Remove(package.m_Name);
        }
    }
}
