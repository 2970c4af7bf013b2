/*
 * Stand-in for the front-panel framework: the store of saved connections (logical names), kept as an
 * XML file under the user's application-data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Agilent.ModularInstruments.Common.Sfp.Ivi
{
	public class AgilentIviConfigStore
	{
		private readonly string mStoreName;
		private string mLocation;

		/// <summary>
		/// A store kept in the file <paramref name="storeName"/>.xml.
		/// </summary>
		public AgilentIviConfigStore(string storeName)
		{
			mStoreName = storeName;
			LogicalNames = new List<string>();
		}

		/// <summary>
		/// Load keeps the logical names of this software module alone; all when it is empty.
		/// </summary>
		public string RequiredSoftwareModule { get; set; }

		public string PreferredLocation
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IVI", mStoreName + ".xml"); }
		}

		/// <summary>
		/// The logical names that the last Load kept.
		/// </summary>
		internal List<string> LogicalNames { get; private set; }

		public void Load(string location)
		{
			mLocation = location;
			LogicalNames = Read().Elements("LogicalName")
				.Where(entry => string.IsNullOrEmpty(RequiredSoftwareModule) || (string)entry.Attribute("SoftwareModule") == RequiredSoftwareModule)
				.Select(entry => (string)entry.Attribute("Name"))
				.ToList();
		}

		/// <summary>
		/// Saves a connection under <paramref name="name"/>, replacing one of the same name.
		/// </summary>
		public void CreateOrReplaceLogicalInstrument(string name, string description, string softwareModule, string resourceDescriptor, object configuration)
		{
			XElement store = Read();
			Find(store, name).Remove();
			store.Add(new XElement("LogicalName",
				new XAttribute("Name", name),
				new XAttribute("Description", description ?? string.Empty),
				new XAttribute("SoftwareModule", softwareModule),
				new XAttribute("ResourceDescriptor", resourceDescriptor ?? string.Empty),
				Convert.ToString(configuration)));
			Write(store);
		}

		public void DeleteLogicalInstrument(string name)
		{
			XElement store = Read();
			Find(store, name).Remove();
			Write(store);
		}

		private string Location
		{
			get { return mLocation ?? PreferredLocation; }
		}

		private XElement Read()
		{
			return File.Exists(Location) ? XElement.Load(Location) : new XElement("LogicalNames");
		}

		private void Write(XElement store)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Location));
			store.Save(Location);
			Load(Location);
		}

		private static IEnumerable<XElement> Find(XElement store, string name)
		{
			return store.Elements("LogicalName").Where(entry => (string)entry.Attribute("Name") == name).ToList();
		}
	}
}
