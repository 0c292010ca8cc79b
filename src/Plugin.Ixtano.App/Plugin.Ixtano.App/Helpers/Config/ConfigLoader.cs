/*
 * Reads and writes one JSON file per configuration type in the host's configs directory, named
 * after the type. Load falls back to Default when the file is missing, and the plugin-config
 * loader overrides Default so it starts with a five-minute payment wait.
 */
using System.IO;
using Clients.Click.Models;
using Clients.Ixtano.Models;
using Clients.PayMe.Models;
using Plugin.Ixtano.App.Extensions;
using Plugin.Ixtano.App.Models;

namespace Plugin.Ixtano.App.Helpers.Config
{
	public abstract class ConfigLoader<T> where T : class, new()
	{
		/// <summary>
		/// Example: for ClickConfig this is ClickConfig.json inside the configs directory. The path
		/// is recomputed on each access.
		/// </summary>
		private static string FilePath => Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), typeof(T).Name + ".json");

		public T Load()
		{
			// A default that is returned is not written to disk; only Save creates the file.
			return File.Exists(FilePath) ? File.ReadAllText(FilePath).FromJson<T>() : Default();
		}

		public void Save(T config)
		{
			// Creates the configs directory when it does not exist yet, so writing the file cannot
			// fail for lack of it.
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, config.ToJson());
		}

		protected virtual T Default()
		{
			return new T();
		}
	}

	public class ClickConfigLoader : ConfigLoader<ClickConfig>
	{
	}

	public class PayMeConfigLoader : ConfigLoader<PayMeConfig>
	{
	}

	public class IxtanoConfigLoader : ConfigLoader<IxtanoConfig>
	{
	}

	public class IxtanoPluginConfigLoader : ConfigLoader<IxtanoPluginConfig>
	{
		protected override IxtanoPluginConfig Default()
		{
			return IxtanoPluginConfig.Default;
		}
	}
}
