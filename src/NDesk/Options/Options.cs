/*
 * Generic callback signature receiving one key and one value of chosen types.
 */
namespace NDesk.Options
{
  public delegate void OptionAction<TKey, TValue> (TKey key, TValue value);

}
