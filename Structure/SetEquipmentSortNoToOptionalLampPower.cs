/*
 * Sets the SortNo of each optional lamp's equipment to that lamp's power cast to int, for every
 * data item of an article. The Obsolete attribute with true turns any use of this class into a
 * compile error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Structure
{
    [Obsolete("Die Funktionalität dieser Klasse scheint nicht den Erwartungen des Entwicklers während der Entwicklung zu entsprechen und sollte nicht verwendet werden.", true)]
    public class SetEquipmentSortNoToOptionalLampPower :
        IObjectModificator<Article>
    {
        #region IObjectModificator<Article> Member

        public void Modify(Article operand)
        {
            List<DataItem> dataItemList;
            try
            {
                // Any exception while fetching data items is swallowed, and the article is then
                // left untouched.
                dataItemList = Structure.ULDEngine.GetDataItems(operand);
            }
            catch (Exception)
            {
                dataItemList = new List<DataItem>();
            }
            foreach (DataItem dataItem in dataItemList)
            {
                // SelectMany flattens the optional lamps of all LEO entries into one sequence, so
                // each occurrence is updated once.
                foreach (LampData lampData in
                    dataItem.LEOList.SelectMany(leo => leo.LampDataOptionals))
                {
                    lampData.Equip.SortNo = (int)lampData.Lamp.LampData.Power;
                }
            }
        }
        #endregion
    }
}
