using System;
using System.Collections;
using eldalio.Operations;
using Vuforia;

namespace Zenvoro.AR.QCAR
{
	/// <summary>
	/// Loads a Vuforia data set from its XML file (its DAT file lies beside it).
	/// </summary>
	public class QCARDataSetLoadOp : SimpleOperation<QCARDataSetLoadOp>, IQCARDataSetLoadOp
	{
		public QCARDataSetLoadOp(string xmlFilepath)
		{
			curOp = Load(xmlFilepath);
		}

		public DataSet LoadedDataSet { get; private set; }

		/// <summary>
		/// Loads in the first step. On failure it throws with the helper's message and
		/// LoadedDataSet stays null.
		/// </summary>
		private IEnumerator Load(string xmlFilepath)
		{
			string error;
			DataSet dataSet = DataSetHelper.SharedInstance.LoadDataSetAtPath(xmlFilepath, out error);
			if (dataSet == null)
			{
				throw new Exception(error);
			}
			LoadedDataSet = dataSet;
			yield break;
		}
	}
}
