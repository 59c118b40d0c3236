using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using LorraVo.Core.Helpers;

namespace LorraVo.Core.Services.Security
{
    /// <summary>
    /// A signing profile: the private key and certificate that sign checklists.
    /// </summary>
    public class KeyPairProfile
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string PrivateKeyPath { get; set; }

        public string CertificatePath { get; set; }
    }

    /// <summary>
    /// The full paths of a profile's files (relative ones stand in the config directory); null without a profile or path.
    /// </summary>
    public static class KeyPairProfileExtensions
    {
        public static string PrivateKeyFullName(this KeyPairProfile profile) => FullName(profile?.PrivateKeyPath);

        public static string CertificateFullName(this KeyPairProfile profile) => FullName(profile?.CertificatePath);

        private static string FullName(string path) => string.IsNullOrEmpty(path) ? null : Path.GetFullPath(path, DirectoryHelper.ConfigDirectory);
    }

    /// <summary>
    /// The signing profiles and the one in use; changes stay pending until saved or discarded.
    /// </summary>
    public interface IKeyPairService
    {
        bool IsDirty { get; }

        /// <summary>The profile in use; null when none is loaded.</summary>
        KeyPairProfile CurrentProfile { get; }

        string CurrentProfileName { get; }

        List<string> ProfileNames { get; }

        string Description { get; set; }

        /// <summary>Sets the current profile's private key file; throws when the file is missing.</summary>
        string PrivateKeyPath { get; set; }

        /// <summary>Sets the current profile's certificate file; throws when the file is missing.</summary>
        string CertificatePath { get; set; }

        void LoadProfile(string name);

        void CreateProfile(string name);

        void RemoveProfile(string name);

        void DiscardChanges();

        void SaveProfiles();
    }

    /// <summary>
    /// Keeps the signing profiles in <c>KeyPairProfiles.json</c> in the config directory.
    /// </summary>
    public class KeyPairService : IKeyPairService
    {
        private static readonly Lazy<KeyPairService> LazyInstance = new Lazy<KeyPairService>(() => new KeyPairService());

        private string saved;
        private Settings settings;

        private KeyPairService()
        {
            this.saved = File.Exists(FilePath) ? File.ReadAllText(FilePath) : JsonSerializer.Serialize(new Settings());
            this.DiscardChanges();
        }

        public static IKeyPairService Instance => LazyInstance.Value;

        public bool IsDirty => JsonSerializer.Serialize(this.settings) != this.saved;

        public KeyPairProfile CurrentProfile => this.Find(this.settings.CurrentProfileName);

        public string CurrentProfileName => this.CurrentProfile?.Name;

        public List<string> ProfileNames => this.settings.Profiles.Select(p => p.Name).ToList();

        public string Description
        {
            get => this.CurrentProfile?.Description;
            set => this.CurrentProfile?.Description = value;
        }

        public string PrivateKeyPath
        {
            get => this.CurrentProfile?.PrivateKeyPath;
            set => this.CurrentProfile.PrivateKeyPath = Existing(value);
        }

        public string CertificatePath
        {
            get => this.CurrentProfile?.CertificatePath;
            set => this.CurrentProfile.CertificatePath = Existing(value);
        }

        private static string FilePath => Path.Combine(DirectoryHelper.ConfigDirectory, "KeyPairProfiles.json");

        public void LoadProfile(string name)
        {
            this.settings.CurrentProfileName = this.Find(name)?.Name ?? throw new ArgumentException($"No signing profile '{name}'.", nameof(name));
        }

        public void CreateProfile(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || this.Find(name) != null)
            {
                throw new ArgumentException($"A signing profile named '{name}' exists already or the name is empty.", nameof(name));
            }
            this.settings.Profiles.Add(new KeyPairProfile { Name = name });
        }

        public void RemoveProfile(string name)
        {
            this.settings.Profiles.Remove(this.Find(name));
            if (this.CurrentProfile == null)
            {
                this.settings.CurrentProfileName = null;
            }
        }

        public void DiscardChanges()
        {
            this.settings = JsonSerializer.Deserialize<Settings>(this.saved);
        }

        public void SaveProfiles()
        {
            var text = JsonSerializer.Serialize(this.settings);
            Directory.CreateDirectory(DirectoryHelper.ConfigDirectory);
            File.WriteAllText(FilePath, text);
            this.saved = text;
        }

        private static string Existing(string path)
        {
            return File.Exists(path) ? Path.GetFullPath(path) : throw new FileNotFoundException(null, path);
        }

        private KeyPairProfile Find(string name)
        {
            return this.settings.Profiles.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// The file's content: the profiles and the one in use.
        /// </summary>
        private class Settings
        {
            public string CurrentProfileName { get; set; }

            public List<KeyPairProfile> Profiles { get; set; } = new List<KeyPairProfile>();
        }
    }
}
