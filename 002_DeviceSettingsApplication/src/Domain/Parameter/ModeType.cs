/*
 * Gives the two access kinds a parameter mode can have, visible only within this assembly.
 */
namespace DeviceSettings.Application.Domain.Parameter
{
    enum ModeType { 
        /// <summary>доступ: ro</summary>
        Reading, 
        /// <summary>доступ: wo</summary>
        Writing }
}
