/*
 * A name paired with an untyped value, as StreamValue implements it.
 */
namespace P2CModel.NativeWrappers
{
	public interface IStreamValue
	{
		string Name { get; }
		object Value { get; }
	}
}
