/*
 * Contract to expand or collapse a parameter, identified by its UId, asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.ApplicationLayer
{
    public interface IChangeParameterExpandingService
    {
        Task Expand(Guid parameterUId);
        Task Collapse(Guid parameterUId);
    }
}
