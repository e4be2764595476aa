namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain
{
    /// <summary>
    /// Представляет сопоставление столбца
    /// </summary>
    public class ColumnMapping
    {
        /// <summary>
        /// Идентификатор назначения столбца
        /// </summary>
        public int ColumnDestinationId { get; set; }

        /// <summary>
        /// Индекс исходного имени столбца
        /// </summary>
        public int ColumnSourceId { get; set; }

        /// <summary>
        /// Имя столбца исходного файла
        /// </summary>
        public string ColumnSourceName { get; set; }

        /// <summary>
        /// Процент надбавки к цене
        /// </summary>
        public decimal PriceMarkup { get; set; }

        /// <summary>
        /// Имеет отображение
        /// </summary>
        public bool HasMapping { get; set; }
    }
}
