/*
 * One bit of a bit-mask parameter in the JSON file, identified by its bit number.
 */
namespace DeviceSettings.DAL.StoreModels;

internal record BitParameterStoreModel
{
  public string? Value { get; init; }

  public string? Description { get; init; }

  public int BitNumber { get; init; }

  public BitParameterStoreModel(int bitNumber, string? description, string? value)
  {
    BitNumber = bitNumber;
    Value = value;
    Description = description;
  }
}
