/*
 * Area that lists the names of the given language plugins. The names are copied once at
 * construction, so later changes to the source are not shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QUAREFEN.Core.Client;
using QUAREFEN.Core.Client.Area;

namespace QUAREFEN.LogReader
{
	public class PluginsAreaViewModel : AreaViewModel
	{
		public ObservableCollection<string> Plugins { get; }

		public PluginsAreaViewModel(IEnumerable<ILanguage> plugins)
		{
			Plugins = new ObservableCollection<string>(plugins.Select(x => x.Name));
		}

		public override Uri GetResources()
		{
			return PackUri.Create(this, "/PluginsArea/PluginsAreaView.xaml");
		}
	}
}
