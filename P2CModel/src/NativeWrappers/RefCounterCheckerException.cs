/*
 * Exception whose text lists resource wrappers that still hold references. Each entry shows the
 * wrapper, its RefCounter and, when a StackTrace was recorded, that trace's frames. The whole text
 * is built once in the constructor on top of the base exception text, and ToString returns that
 * stored text.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using System.Text;

namespace P2CModel.NativeWrappers
{
	public class RefCounterCheckerException : System.Exception
	{
		private string exString;

		public RefCounterCheckerException(List<KeyValuePair<ResourceWrapper, StackTrace>> resources)
		{
			StringBuilder message = new StringBuilder(base.ToString());
			message.Append(String.Format("\r\nResources licks ({0}):\r\n", resources.Count));
			foreach (KeyValuePair<ResourceWrapper, StackTrace> pair in resources)
			{
				message.Append(String.Format("\t{0}\tcounter = {1}\r\n", pair.Key.ToString(), pair.Key.RefCounter));
				if (pair.Value != null)
				{
					foreach (StackFrame frame in pair.Value.GetFrames())
					{
						message.Append("\t\t");
						message.Append(frame.ToString());
					}
				}
			}
			this.exString = message.ToString();
		}

		public override string ToString()
		{
			return this.exString;
		}
	}
}
