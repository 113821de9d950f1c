using Vuforia;

namespace Zenvoro.AR.QCAR
{
	public interface IQCARDataSelLoadOp
	{
		DataSet LoadedDataSet {get;}
	}
}
