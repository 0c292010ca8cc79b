/*
 * Generic wrapper holding one value of type T in Data.
 */
namespace Plugin.Ixtano.App.Models
{
	public class OrderExternalData<T>
	{
		public T Data { get; set; }
	}
}
