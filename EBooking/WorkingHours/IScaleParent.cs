using cz.valvivex.com.EBooking;
using System;

namespace EBooking.WorkingHours
{
    public interface IScaleParent
    {
        /// <summary>
        /// Ukazuje zda WH věci lze průběžně editovat přímo v GUI (tj. co se týče práv a nastavení). Pokud ne, je to z nějakého důvodu zakázáno (např. kvůli MSS) a měly být zakázány i další související funkce, třeba dvojklik na scale pro vytvoření rozvrhu
        /// </summary>
        bool CalendarWHEditAllowed { get; }
        void CreateNewRule(DateTime dateTime, WHRuleType type, User user = null);
    }
}
