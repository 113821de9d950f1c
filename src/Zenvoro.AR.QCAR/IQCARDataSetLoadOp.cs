/*
 * Exposes the DataSet that a data set load operation produced.
 */
using Vuforia;

namespace Zenvoro.AR.QCAR
{
	public interface IQCARDataSetLoadOp
	{
		DataSet LoadedDataSet {get;}
	}
}
