namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// ReadOnly is 0, so an unset value gives the most restricted mode.
    /// </summary>
    public enum ConsumerSpaceRegularUsersAccessModeDto
    {
        /// <summary>
        /// Только для чтения
        /// </summary>
        ReadOnly = 0,
        
        /// <summary>
        /// На чтенение свойств,
        /// в пределах N-шаблонов Коннекторов (для параметров только на StaticText),
        /// с отключением cache,
        /// с отключением сохранения состояния и
        /// запуска.
        /// </summary>
        ReadNStaticItemsCUD = 1
    }
}
