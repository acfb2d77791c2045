/*
 * Defines four immutable requests that name which device parameter a user's change concerns, each
 * carrying only identifiers and no new value or text. Plain value and description changes need
 * just the parameter identifier, so they are positional records with one Guid. Bit-level changes
 * also need the identifier of one bit mask value, so those two records take both Guids through a
 * constructor and expose them as get-only properties. Being records, all four compare by value:
 * two requests built from the same identifiers are equal. None of them checks its input, so
 * Guid.Empty is accepted and kept as given.
 */
namespace DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga;

/// <summary>
/// Информация для конфигурации сущности на изменение пользователем значения параметра.<br /><br />
/// Используется в специфических частях слоя использования для создания контекста оркестратора, конфигурируемого в соответствии с целями саги.<br />
/// Кроме того, применяются в адаптерах пользовательского интерфейса для указания целей использования этих специфических частей слоя использования.
/// </summary>
/// <param name="ParameterUId">Уникальный и неизменяемый идентификатор параметра, значение которого меняется.</param>
public sealed record ConfigureForChangeParameterValue(Guid ParameterUId);

/// <summary>
/// Информация для конфигурации сущности на изменение пользователем процентного описания параметра.<br /><br />
/// Используется в специфических частях слоя использования для создания контекста оркестратора, конфигурируемого в соответствии с целями саги.<br />
/// Кроме того, применяются в адаптерах пользовательского интерфейса для указания целей использования этих специфических частей слоя использования.<br /><br />
/// Инкапсулирует данные, необходимые для кэширования элементов коллекций, формирования запросов на отдельные работы и прочее.<br /><br />
/// Адаптер пользовательского интерфейса (UI-адаптер) содержит экзепляр данного типа, когда пользователь выбирает «Изменить описание» из контекстного меню этого параметра в соответствующей коллекции.
/// </summary>
/// <param name="ParameterUId">Уникальный и неизменяемый идентификатор параметра, процентное описание которого меняется.</param>
public sealed record ConfigureForChangeParameterDescription(Guid ParameterUId);

/// <summary>
/// Информация для конфигурации сущности на изменение значения битового параметра в результате выбора пользователем значения битовой маски бита.<br /><br />
/// Используется в специфических частях слоя использования для создания контекста оркестратора, конфигурируемого в соответствии с целями саги.<br />
/// Кроме того, применяются в адаптерах пользовательского интерфейса для указания целей использования этих специфических частей слоя использования.<br /><br />
/// Инкапсулирует данные, необходимые для кэширования элементов коллекций, формирования запросов на отдельные работы и прочее.<br /><br />
/// Адаптер пользовательского интерфейса (UI-адаптер) содержит экзепляр данного типа, когда пользователь выполняет одно из следующих действий:
/// <list type="bullet">
///     <item>
///         <description>Выбирает значение «Reset» в комбобоксе соответствующей битовой маски соответствующего битового параметра.</description>
///     </item>
///     <item>
///         <description>Выбирает значение «Set» в комбобоксе соответствующей битовой маски битового параметра.</description>
///     </item>
/// </list>
/// Действия обрабатываются в порядке поступления сообщений, моделирующих однозначный выбор пользователем конкретных элементов коллекций.
/// </summary>
public sealed record ConfigureForChangeBitParameterValue
{
    /// <summary>
    /// Создаёт экземпляр <see cref="ConfigureForChangeBitParameterValue"/>.
    /// </summary>
    /// <param name="parameterUId">Уникальный и неизменяемый идентификатор битового параметра, значение которого меняется.</param>
    /// <param name="bitMaskUId">Уникальный и неизменяемый идентификатор выбранного пользователем значения битовой маски, по которому фиксируется новое значение параметра.</param>
    public ConfigureForChangeBitParameterValue(Guid parameterUId, Guid bitMaskUId)
    {
        // The constructor argument parameterUId is stored under the name BitParameterUId, so
        // callers pass the plain parameter identifier and read it back with the Bit prefix.
        // Nothing is validated or looked up here, so an unknown or empty Guid only shows up later,
        // when something resolves it.
        BitParameterUId = parameterUId;
        // The mask identifier is kept unchanged, and together with the parameter identifier it
        // makes up the record's value equality. For example, two requests built from the same
        // parameter Guid and the same mask Guid compare equal, while the same parameter with a
        // different mask Guid does not.
        BitMaskUId = bitMaskUId;
    }

    /// <summary>
    /// Уникальный и неизменяемый идентификатор битового параметра.
    /// </summary>
    public Guid BitParameterUId { get; }

    /// <summary>
    /// Уникальный и неизменяемый идентификатор выбранного значения битовой маски.
    /// </summary>
    public Guid BitMaskUId { get; }
}

/// <summary>
/// Информация для конфигурации сущности на сохранение изменённого процентного описания бита битового параметра.<br /><br />
/// Используется в специфических частях слоя использования для создания контекста оркестратора, конфигурируемого в соответствии с целями саги.<br />
/// Кроме того, применяются в адаптерах пользовательского интерфейса для указания целей использования этих специфических частей слоя использования.<br /><br />
/// Инкапсулирует данные, необходимые для кэширования элементов коллекций, формирования запросов на отдельные работы и прочее.<br /><br />
/// Действия обрабатываются в порядке поступления сообщений, моделирующих однозначный выбор пользователем конкретных элементов коллекций.
/// </summary>
public sealed record ConfigureForChangeBitDescription
{
    /// <summary>
    /// Создаёт экземпляр <see cref="ConfigureForChangeBitDescription"/>.
    /// </summary>
    /// <param name="parameterUId">Уникальный и неизменяемый идентификатор битового параметра, к которому принадлежит бит, процентное описание которого было изменено.</param>
    /// <param name="bitMaskUId">Уникальный и неизменяемый идентификатор возможного значения — битовой маски, на основе которого получают доступ к тексту описания.</param>
    public ConfigureForChangeBitDescription(Guid parameterUId, Guid bitMaskUId)
    {
        // Has the same shape as ConfigureForChangeBitParameterValue but is a separate type, so
        // code can tell a bit description edit from a bit value change by the request's type
        // alone, even when both carry identical Guids. The parameter identifier is stored under
        // BitParameterUId without any checks.
        BitParameterUId = parameterUId;
        // Here the mask identifier is the key to the description text of one bit, not a newly
        // selected value, and it is stored as given without checking that it belongs to the
        // parameter above.
        BitMaskUId = bitMaskUId;
    }

    /// <summary>
    /// Уникальный и неизменяемый идентификатор битового параметра.
    /// </summary>
    public Guid BitParameterUId { get; }

    /// <summary>
    /// Уникальный и неизменяемый идентификатор битовой маски.
    /// </summary>
    public Guid BitMaskUId { get; }
}
