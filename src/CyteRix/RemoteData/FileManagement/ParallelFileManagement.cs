/*
 * Declares an empty internal class whose only constructor does nothing.
 */
using System.Security.Cryptography;
using MellaTix.Utilities;
using RalraRex.Utilities;

namespace CyteRix.RemoteData.FileManagement
{	
	class ParallelFileManagement
	{
		public ParallelFileManagement()
		{
		}
	}
}
