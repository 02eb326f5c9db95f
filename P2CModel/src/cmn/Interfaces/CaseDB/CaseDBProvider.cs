using System.IO;
using System.Xml.Serialization;

namespace cmn.Interfaces.CaseDB
{
	/// <summary>
	/// The data of a case, kept in one plain file in the case folder. Each part of the model adds
	/// its lists to CaseDBData; readers and writers of the task data lock SyncTaskData.
	/// </summary>
	public partial class CaseDBProvider
	{
		private string file;
		private CaseDBData data;
		private object syncTaskData = new object();

		/// <summary>
		/// Reads the file when it exists, else starts with empty data.
		/// </summary>
		public CaseDBProvider(string file)
		{
			this.file = file;
			if (File.Exists(file))
			{
				using (FileStream stream = File.OpenRead(file))
				{
					data = (CaseDBData)new XmlSerializer(typeof(CaseDBData)).Deserialize(stream);
				}
			}
			else
			{
				data = new CaseDBData();
			}
		}

		public object SyncTaskData
		{
			get { return syncTaskData; }
		}

		public void Save()
		{
			lock (syncTaskData)
			{
				using (FileStream stream = File.Create(file))
				{
					new XmlSerializer(typeof(CaseDBData)).Serialize(stream, data);
				}
			}
		}
	}

	/// <summary>
	/// What the case file holds.
	/// </summary>
	public partial class CaseDBData
	{
	}
}
