/*
 * Exposes the factory's DocumentUrn under a deprecated public alias and as the explicit
 * IDocumentFactoryV2 member.
 */
using System;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace DeviceSettings.Infrastructure.Adapters;

internal sealed partial class DeviceDocumentFactory
{
    [Obsolete("см. DocumentUrn")]
    public Urn PluginUrn => DocumentUrn;

    Urn IDocumentFactoryV2.DocumentUrn => DocumentUrn;
}
