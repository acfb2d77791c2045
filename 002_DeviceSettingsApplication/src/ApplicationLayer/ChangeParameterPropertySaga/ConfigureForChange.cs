/*
 * Defines four immutable requests that name which device parameter a user's change concerns, each
 * carrying only identifiers and no new value or text. Plain value and description changes need
 * just the parameter identifier, so they are positional records with one Guid. Bit-level changes
 * also need the identifier of the bit-mask parameter that owns the bit, so those two records take
 * both Guids through a constructor and expose them as get-only properties. Being records, all four
 * compare by value: two requests built from the same identifiers are equal. None of them checks its
 * input, so Guid.Empty is accepted and kept as given.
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
/// Информация для конфигурации сущности на изменение пользователем описания параметра.<br /><br />
/// Используется в специфических частях слоя использования для создания контекста оркестратора, конфигурируемого в соответствии с целями саги.<br />
/// Кроме того, применяются в адаптерах пользовательского интерфейса для указания целей использования этих специфических частей слоя использования.<br /><br />
/// Инкапсулирует данные, необходимые для кэширования элементов коллекций, формирования запросов на отдельные работы и прочее.<br /><br />
/// Адаптер пользовательского интерфейса (UI-адаптер) содержит экземпляр данного типа, когда пользователь выбирает «Изменить описание» из контекстного меню этого параметра в соответствующей коллекции.
/// </summary>
/// <param name="ParameterUId">Уникальный и неизменяемый идентификатор параметра, описание которого меняется.</param>
public sealed record ConfigureForChangeParameterDescription(Guid ParameterUId);

/// <summary>
/// Информация для конфигурации сущности на изменение значения битового параметра в результате выбора пользователем значения битовой маски бита.<br /><br />
/// Используется в специфических частях слоя использования для создания контекста оркестратора, конфигурируемого в соответствии с целями саги.<br />
/// Кроме того, применяются в адаптерах пользовательского интерфейса для указания целей использования этих специфических частей слоя использования.<br /><br />
/// Инкапсулирует данные, необходимые для кэширования элементов коллекций, формирования запросов на отдельные работы и прочее.<br /><br />
/// Адаптер пользовательского интерфейса (UI-адаптер) содержит экземпляр данного типа, когда пользователь выполняет одно из следующих действий:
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
    /// <param name="bitParameterUId">Уникальный и неизменяемый идентификатор битового параметра, значение которого меняется.</param>
    /// <param name="bitMaskUId">Уникальный и неизменяемый идентификатор битовой маски, которой принадлежит бит.</param>
    public ConfigureForChangeBitParameterValue(Guid bitParameterUId, Guid bitMaskUId)
    {
        // Nothing is validated or looked up here, so an unknown or empty Guid only shows up later,
        // when something resolves it.
        BitParameterUId = bitParameterUId;
        // The mask identifier is kept unchanged, and together with the bit identifier it makes up
        // the record's value equality. For example, two requests built from the same bit Guid and
        // the same mask Guid compare equal, while the same bit with a different mask Guid does not.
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

/// <summary>
/// Информация для конфигурации сущности на сохранение изменённого описания бита битового параметра.<br /><br />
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
    /// <param name="bitParameterUId">Уникальный и неизменяемый идентификатор битового параметра, описание которого было изменено.</param>
    /// <param name="bitMaskUId">Уникальный и неизменяемый идентификатор битовой маски, которой принадлежит бит.</param>
    public ConfigureForChangeBitDescription(Guid bitParameterUId, Guid bitMaskUId)
    {
        // Has the same shape as ConfigureForChangeBitParameterValue but is a separate type, so
        // code can tell a bit description edit from a bit value change by the request's type
        // alone, even when both carry identical Guids. The bit identifier is stored without any
        // checks.
        BitParameterUId = bitParameterUId;
        // The mask identifier names the bit-mask parameter that owns the bit; it is stored as
        // given without checking that the bit belongs to it.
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
