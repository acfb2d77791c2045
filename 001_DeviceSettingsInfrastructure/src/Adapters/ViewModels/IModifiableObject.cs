/*
 * Marks a view model whose modification state is read from the hash of its equality attributes.
 */
namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

public interface IModifiableObject;
