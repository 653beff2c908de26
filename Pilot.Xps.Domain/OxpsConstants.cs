namespace Pilot.Xps.Domain
{
    /// <summary>
    /// Реализация констант типов документов для спецификации OpenXPS.
    /// </summary>
    internal class OxpsConstants : XpsConstants
    {
        /// <summary>
        /// Пространство имен XPS документа.
        /// </summary>
        public override string XpsXmlns => OPEN_XPS_XMLN;

        /// <summary>
        /// Тип ресурсов.
        /// </summary>
        public override string TypeFixedPresentation => "http://schemas.openxps.org/oxps/v1.0/fixedrepresentation";

        /// <summary>
        /// Тип для цифровых подписей.
        /// </summary>
        public override string TypeSignatureDefinitions => "http://schemas.openxps.org/oxps/v1.0/signature-definitions";
    }
}
