using System.Configuration;

namespace Dordetec.ControlPatterns.Primitives
{
	public static class ConfigLoader
	{
		/// <summary>
		/// Загружает конфигурационную сцелцию из файла конфигурации по умолчанию.
		/// </summary>
		public static TConfig LoadFromDefaultConfig<TConfig>(string sectionName)
			where TConfig : ConfigurationSection, new()
		{
			var section = (TConfig)ConfigurationManager.GetSection(sectionName);
			if (section == null)
			{
				// A missing section yields a new TConfig with its defaults, so callers never get
				// null.
				section = new TConfig();
			}

			return section;
		}

		/// <summary>
		/// Загружает конфигурационную сцелцию из файла по указанному имени.
		/// Если файл не найден или он не содержит нужной секции, то возвращает пустую секцию.
		/// </summary>
		public static TConfig LoadFromFile<TConfig>(string sectionName, string path)
			where TConfig : ConfigurationSection, new()
		{
			var fileMap = new ExeConfigurationFileMap
			{
				ExeConfigFilename = path
			};

			var config = ConfigurationManager.OpenMappedExeConfiguration(
				fileMap,
				ConfigurationUserLevel.None);

			var section = (TConfig)config.GetSection(sectionName);
			if (section == null)
			{
				// As in the default loader, an absent section becomes a fresh TConfig.
				section = new TConfig();
			}

			return section;
		}

		/// <summary>
		/// Если параметр <paramref name="path"/> не равен null, то вызывается <see cref="LoadFromFile{TConfig}(string, string)"/>,
		/// иначе вызывается метод <see cref="LoadFromDefaultConfig{TConfig}(string)"/>.
		/// </summary>
		public static TConfig LoadFromFileOrDefaultConfig<TConfig>(string sectionName, string path)
			where TConfig : ConfigurationSection, new()
		{
			if (path != null)
			{
				// Only null selects the default file; an empty string still goes to LoadFromFile.
				return LoadFromFile<TConfig>(sectionName, path);
			}
			else
			{
				return LoadFromDefaultConfig<TConfig>(sectionName);
			}
		}
	}
}
