using EBooking.EServices;
using EBooking.UserControlsModels;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EBooking
{
    /// <summary>
    /// Konfigurační model aplikace.
    /// </summary>
    public class ImplementationFormModel : IPermissionsServer, INotifyPropertyChanged, IMultiselectComboActivitiesModelParent, IMultiselectComboFreeTimeBlocksModelParent, IMultiSelectCalendarsModel, IDisposable
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор конфигурационного модела.
        /// </summary>
        /// <param name="parent">родитель модела</param>
        public ImplementationFormModel(IImplementationFormModelParent parent)
        {
            this.parent = parent;
            if (parent != null)
            {
                if (parent.ImplementationFormModelDataManager != null)
                {
                    SMSSelectedActivitiesModel = new MultiselectComboActivitiesModel(this, SmsForActionTypeEnum.CreateApp);
                    SMSForChDateSelectedActivitiesModel = new MultiselectComboActivitiesModel(this, SmsForActionTypeEnum.ChDateApp);
                    SMSForStornoSelectedActivitiesModel = new MultiselectComboActivitiesModel(this, SmsForActionTypeEnum.CancelApp);
                    SMSForReminderSelectedCalendarsModel = new MultiSelectCalendarsModel(this, "");
                    sMSForReminderSelectedCalendarsGuidsSubscribtion = SMSForReminderSelectedCalendarsModel.SelectedCalendarGuids.Subscribe(selectedCals =>
                    {
                        smsForReminderSelectedCalendars = selectedCals.ToArray(); //this code invokes when user checked some calendar in dropdown list
                    });
                    SelectedFreeTimeBlocksModel = new MultiselectComboFreeTimeBlocksModel(this);
                }

                permanentDisplayNumberOfOrders = parent.PermanentDisplayNumberOfOrders;
                highLightingEnabled = parent.HighLightingEnabled;
            }
        }
        #endregion

        /// <summary>
        /// Событие изминения свойств
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Идентификатор пользователя в AIS.
        /// </summary>
        public string AisAuthUserId
        {
            get { return parent.LoginInfo.AisAuthUserId; }
        }

        /// <summary>
        /// Uživatelské jméno do IIS nebo EServices.
        /// </summary>
        public string AisUserId
        {
            get { return parent.LoginInfo.AisUserId.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Aktivní uživatel
        /// </summary>
        public cz.valvivex.com.EBooking.AuthorizedUser ActiveUser
        {
            get { return new cz.valvivex.com.EBooking.AuthorizedUser(); }
        }

        /// <summary>
        /// Je potřeba udělat povolit aktivnímu uživateli prohlížení kalendáře zadaného uživatele.
        /// </summary>
        public bool ViewAisUserCalendar => true;

        /// <summary>
        /// Время анимации.
        /// </summary>
        public int AnimationTime
        {
            get { return parent.AnimationTime; }
        }

        /// <summary>
        /// Модель обекта для настройки EmailTemplate модуля EbookingModule.
        /// </summary>
        public EmailTemplateModel EmailTemplateModel
        {
            get { return emailTemplateModel; }
            set
            {
                emailTemplateModel = value;
                onPropertyChaged("EmailTemplateModel");
            }
        }

        /// <summary>
        /// Родитель объекта моделирования конфигурации.
        /// </summary>
        public IImplementationFormModelParent ImplementationFormConfig
        {
            get { return parent; }
        }

        /// <summary>
        /// Поставщик данных для записи конфигурации.
        /// </summary>
        public IImplementationFormModelDataManager ImplementationFormModelDataManager
        {
            get { return parent.ImplementationFormModelDataManager; }
        }

        /// <summary>
        /// Флаг об необходимости обновления календаря.
        /// </summary>
        public bool IsCalendarRefreshNeeded
        {
            get
            {
                bool result = false;
                if (!highLightingEnabled.Equals(parent.HighLightingEnabled))
                {
                    result = true;
                }
                if (!permanentDisplayNumberOfOrders.Equals(parent.PermanentDisplayNumberOfOrders))
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Флаг, указывающий на видимость кнопки "Удалить" конфигуратора.
        /// </summary>
        [Bindable(true)]
        public bool IsDeleteBtnVisible
        {
            get { return isDeleteBtnVisible; }
            set {
                bool oldValue = isDeleteBtnVisible;
                isDeleteBtnVisible = value;
                if (oldValue != value)
                {
                    onPropertyChaged("IsDeleteBtnVisible");
                }
            }
        }

        /// <summary>
        /// Флаг, указывающий на видимость кнопки "Сохранить как" конфигуратора.
        /// </summary>
        [Bindable(true)]
        public bool IsSaveAsBtnVisible
        {
            get { return isSaveAsBtnVisible; }
            set {
                bool oldValue = isSaveAsBtnVisible;
                isSaveAsBtnVisible = value;
                if (oldValue != value)
                {
                    onPropertyChaged("IsSaveAsBtnVisible");
                }
            }
        }

        /// <summary>
        /// Список актуальных подразделений и для каждого из них флаг выбранности для почтового уведомления.
        /// </summary>
        public SelectableObject[] SelectedFreeTimeBlocksAllItems
        {
            get
            {
                SelectableObject[] result = new SelectableObject[0];
                if (UserSelectedFreeTimeBlocksTemp != null)
                {
                    //return selected and loaded options only when user didn't set (or didn't make a change in) some other options
                    result = UserSelectedFreeTimeBlocksTemp;
                }
                else if (parent != null && ImplementationFormConfig != null)
                {
                    var allTimeBlocks = parent.ImplementationFormModelDataManager.GetAllFreeTimeBlocks();
                    var labels = allTimeBlocks.Select(tb => tb.Label).Distinct().ToArray();
                    var selectedFreeTimeBlocks = parent.UserSelectedFreeTimeBlocks;
                    result = labels.Select(x => new SelectableObject(x, x) { IsSelected = selectedFreeTimeBlocks.Contains(x) }).ToArray();
                }
                return result;
            }
            set { UserSelectedFreeTimeBlocksTemp = value; }
        }

        /// <summary>
        /// Модель для набора выбора технологческих перерывов.
        /// </summary>
        public MultiselectComboFreeTimeBlocksModel SelectedFreeTimeBlocksModel
        {
            get { return selectedFreeTimeBlocksModel; }
            private set
            {
                selectedFreeTimeBlocksModel = value;
            }
        }

        /// <summary>
        /// Список актуальных активитиес и для каждого из них флаг выбранности для SMS-уведомления для записи на день.
        /// </summary>
        public SelectableObject[] SmsForChDateSelectedActivitiesAllItems
        {
            get
            {
                SelectableObject[] result = new SelectableObject[0];
                if (smsForChDateSelectedActivitiesTemp != null)
                {
                    result = smsForChDateSelectedActivitiesTemp;
                }
                else if (parent != null && ImplementationFormConfig != null)
                {
                    var allActivities = parent.ImplementationFormModelDataManager.GetGlobalActivities();
                    var labels = allActivities.Select(act => act.Label).Distinct().ToArray();
                    var selectedActs = parent.SmsForChDateSelectedActivities;
                    result = labels.Select(x => new SelectableObject(x, x) { IsSelected = selectedActs.Contains(x) }).ToArray();
                }
                return result;
            }
            set { smsForChDateSelectedActivitiesTemp = value; }
        }

        /// <summary>
        /// Модель для набора выбора активитиес для SMS-уведомления для записи на день.
        /// </summary>
        public MultiselectComboActivitiesModel SMSForChDateSelectedActivitiesModel
        {
            get { return sMSForChDateSelectedActivitiesModel; }
            private set
            {
                sMSForChDateSelectedActivitiesModel = value;
            }
        }

        /// <summary>
        /// Поставщик информации о шаблонах текста SMS для записи на день.
        /// </summary>
        public SmsTemplateModel SmsForChDateTemplateModel
        {
            get { return smsForChDateTemplateModel; }
            set
            {
                smsForChDateTemplateModel = value;
                onPropertyChaged("SmsForChDateTemplateModel");
            }
        }

        /// <summary>
        /// Список актуальных активитиес и для каждого из них флаг выбранности для SMS-уведомления при отмене записи.
        /// </summary>
        public SelectableObject[] SmsForStornoSelectedActivitiesAllItems
        {
            get
            {
                SelectableObject[] result = new SelectableObject[0];
                if (smsForStornoSelectedActivitiesTemp != null)
                {
                    result = smsForStornoSelectedActivitiesTemp;
                }
                else if (parent != null && ImplementationFormConfig != null)
                {
                    var allActivities = parent.ImplementationFormModelDataManager.GetGlobalActivities();
                    var labels = allActivities.Select(act => act.Label).Distinct().ToArray();
                    var selectedActs = parent.SmsForStornoSelectedActivities;
                    result = labels.Select(x => new SelectableObject(x, x) { IsSelected = selectedActs.Contains(x) }).ToArray();
                }
                return result;
            }
            set { smsForStornoSelectedActivitiesTemp = value; }
        }

        /// <summary>
        /// Модель для набора выбора активитиес для SMS-уведомления при отмене записи.
        /// </summary>
        public MultiselectComboActivitiesModel SMSForStornoSelectedActivitiesModel
        {
            get { return sMSForStornoSelectedActivitiesModel; }
            private set
            {
                sMSForStornoSelectedActivitiesModel = value;
            }
        }

        /// <summary>
        /// Поставщик информации о шаблонах текста SMS при отмене записи.
        /// </summary>
        public SmsTemplateModel SmsForStornoTemplateModel
        {
            get { return smsForStornoTemplateModel; }
            set
            {
                smsForStornoTemplateModel = value;
                onPropertyChaged("SmsForStornoTemplateModel");
            }
        }

        /// <summary>
        /// Список актуальных активитиес и для каждого из них флаг выбранности для SMS-уведомления.
        /// </summary>
        public SelectableObject[] SmsSelectedActivitiesAllItems
        {
            get
            {
                SelectableObject[] result = new SelectableObject[0];
                if (smsSelectedActivitiesTemp != null)
                {
                    result = smsSelectedActivitiesTemp;
                }
                else if (parent != null && ImplementationFormConfig != null)
                {
                    var allActivities = parent.ImplementationFormModelDataManager.GetGlobalActivities();
                    var labels = allActivities.Select(act => act.Label).Distinct().ToArray();
                    var selectedActs = parent.SmsSelectedActivities;
                    result = labels.Select(x => new SelectableObject(x, x) { IsSelected = selectedActs.Contains(x) }).ToArray();
                }
                return result;
            }
            set { smsSelectedActivitiesTemp = value; }
        }

        /// <summary>
        /// Модель для набора выбора активитиес для SMS-уведомления.
        /// </summary>
        public MultiselectComboActivitiesModel SMSSelectedActivitiesModel
        {
            get { return sMSSelectedActivitiesModel; }
            private set
            {
                sMSSelectedActivitiesModel = value;
            }
        }


        /// <summary>
        /// Модель для многоселекта отображающего список выбранных для напоминания по SMS календарей
        /// </summary>
        public MultiSelectCalendarsModel SMSForReminderSelectedCalendarsModel
        {
            get { return sMSForReminderSelectedCalendarsModel; }
            private set
            {
                sMSForReminderSelectedCalendarsModel = value;
            }
        }

        /// <summary>
        /// Поставщик информации о шаблонах текста SMS в случае напоминаня.
        /// </summary>
        public SmsTemplateModel SmsTemplateModel
        {
            get { return smsTemplateModel; }
            set
            {
                smsTemplateModel = value;
                onPropertyChaged("SmsTemplateModel");
            }
        }


        /// <summary>
        /// Создать экземпляр модела протестирования EA
        /// </summary>
        /// <returns>модель теста EA</returns>
        public EsTester.EsTestWindowModel CreateEsTesterModel()
        {
            return parent.Eservices.CreateEsTesterModel();
        }

        /// <summary>
        /// Создание экземпляра модели сервисных функций.
        /// </summary>
        /// <returns>экземпляр модели сервисных функций</returns>
        public ServiceFunctionsModel CreateServiceFunctionsModel()
        {
            return new ServiceFunctionsModel(parent, parent.IServiceFunctionsDataManager,
                parent.Eservices, parent.OldWorkingHoursParent);
        }

        /// <summary>
        /// EServices jsou vypnuty.
        /// </summary>
        /// <returns>да или нет</returns>
        public bool EServicesIsOff()
        {
            return parent.ImplementationFormModelDataManager.EServicesIsOff();
        }

        /// <summary>
        /// Podporované kalendáře v EBookingu.
        /// </summary>
        /// <returns>список покдерживаемых календарей</returns>
        public List<cz.valvivex.com.EBooking.Calendar> GetAllCalendars()
        {
            return parent.ImplementationFormModelDataManager.GetAllCalendars().ToList();
        }

        /// <summary>
        /// Получить информацию о пользователях.
        /// </summary>
        /// <returns>информация о пользователях</returns>
        public List<cz.valvivex.com.EBooking.AuthorizedUser> GetAuthUsers()
        {
            return parent.ImplementationFormModelDataManager.GetAuthUsers();
        }
        /// <summary>
        /// Получить информацию о актуальных активитиес активированных для
        /// SMS-уведомлений для записи на день.
        /// </summary>
        /// <returns>массив выбранных активитиес</returns>
        public string[] GetSmsForChDateSelectedActivities()
        {
            string[] result = null;
            if (smsForChDateSelectedActivitiesTemp != null)
            {
                result = smsForChDateSelectedActivitiesTemp.Where(x => x.IsSelected).Select(x => x.Title).ToArray();
                smsForChDateSelectedActivitiesTemp = null;
            }
            return result;
        }

        /// <summary>
        /// Получить информацию о актуальных активитиес активированных для
        /// SMS-уведомлений при отмене записи.
        /// </summary>
        /// <returns>массив выбранных активитиес</returns>
        public string[] GetSmsForStornoSelectedActivities()
        {
            string[] result = null;
            if (smsForStornoSelectedActivitiesTemp != null)
            {
                result = smsForStornoSelectedActivitiesTemp.Where(x => x.IsSelected).Select(x => x.Title).ToArray();
                smsForStornoSelectedActivitiesTemp = null;
            }
            return result;
        }

        /// <summary>
        /// Получить информацию о актуальных активитиес активированных для SMS-уведомлений.
        /// </summary>
        /// <returns>массив выбранных активитиес</returns>
        public string[] GetSmsSelectedActivities()
        {
            string[] result = null;
            if (smsSelectedActivitiesTemp != null)
            {
                result = smsSelectedActivitiesTemp.Where(x => x.IsSelected).Select(x => x.Title).ToArray();
                smsSelectedActivitiesTemp = null;
            }
            return result;
        }


        /// <summary>
        /// Получить информацию о календарях активированных для SMS-уведомлений
        /// </summary>
        /// <returns>массив выбранных календарей</returns>
        public Guid[] GetSmsForReminderSelectedCalendars()
        {
            return smsForReminderSelectedCalendars;
        }

        /// <summary>
        /// Установить календари для напоминания по SMS
        /// </summary>
        /// <param name="values">выбранные календари</param>
        public void SetSmsForReminderSelectedCalendars(Guid[] values)
        {
            smsForReminderSelectedCalendars = values;
            SMSForReminderSelectedCalendarsModel.SetSelectedCalendarGuids(smsForReminderSelectedCalendars.ToList());
        }



        /// <summary>
        /// Получить информацию о подразделения, активированных для потчебого уведомления.
        /// </summary>
        /// <returns>массив подразделений</returns>
        public string[] GetUserSelectedFreeTimeBlocks()
        {
            string[] result = null;
            if (UserSelectedFreeTimeBlocksTemp != null)
            {
                result = UserSelectedFreeTimeBlocksTemp.Where(x => x.IsSelected).Select(x => x.Title).ToArray();
                UserSelectedFreeTimeBlocksTemp = null;
            }
            return result; 
        }

        /// <summary>
        /// Пользователь - это администратор.
        /// </summary>
        /// <returns>да или нет</returns>
        public bool IsCurrentUserInRoleV()
        {
            return parent.IsCurrentUserInRoleV();
        }

        /// <summary>
        /// Включены ли настройки разрешений.
        /// </summary>
        /// <returns>включены или нет</returns>
        public bool PermissionsSettingsEnabled()
        {
            return parent.ImplementationFormModelDataManager.IsCheckUserPermissionsOn()
                   && IsCurrentUserInRoleV();
        }

        /// <summary>
        /// Установить разрешения для выбранных пользователей.
        /// </summary>
        /// <param name="permisions">разрешения пользователей</param>
        public void SetUserPermissions(IEnumerable<KeyValuePair<string, cz.valvivex.com.EBooking.UserPermissions>> permisions)
        {
            parent.SetUserPermissions(permisions);
        }

        /// <summary>
        /// Процедура нажатия кнопки: "Выполнить синхронизацию записей с календарём на предприятии"
        /// </summary>

        /// <param name="dispatchedMessage">параметры диалога обратной связи</param>
        public void SynchronizeCalendarAppointmentsClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            if ((parent != null) && (parent.Eservices != null))
            {
                parent.Eservices.SynchronizeCalendarAppointmentsClick(dispatchedMessage);
            }
        }

        /// <summary>
        /// Процедура нажатия кнопки: "Выполнить синхронизацию календаря на предприятии с записями"
        /// </summary>

        /// <param name="dispatchedMessage">параметры диалога обратной связи</param>
        public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage)
        {
            if ((parent != null) && (parent.Eservices != null))
            {
                parent.Eservices.SynchronizeCalendarClick(dispatchedMessage);
            }
        }

        private void onPropertyChaged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public void Dispose()
        {
            if (sMSForReminderSelectedCalendarsGuidsSubscribtion != null)
            {
                sMSForReminderSelectedCalendarsGuidsSubscribtion.Dispose();
                sMSForReminderSelectedCalendarsGuidsSubscribtion = null;
            }
        }

        private EmailTemplateModel emailTemplateModel;
        private bool? highLightingEnabled;
        private bool isDeleteBtnVisible;
        private bool isSaveAsBtnVisible;
        private IImplementationFormModelParent parent;
        private bool? permanentDisplayNumberOfOrders;
        private MultiselectComboFreeTimeBlocksModel selectedFreeTimeBlocksModel;
        private MultiselectComboActivitiesModel sMSForChDateSelectedActivitiesModel;
        private SelectableObject[] smsForChDateSelectedActivitiesTemp; //песочница для пользовательских установок отображаемых активитиес для SMS-уведомлений у записи на день
        private SmsTemplateModel smsForChDateTemplateModel;
        private MultiselectComboActivitiesModel sMSForStornoSelectedActivitiesModel;
        private SelectableObject[] smsForStornoSelectedActivitiesTemp; //песочница для пользовательских установок отображаемых активитиес для SMS-уведомлений при отмене записи
        private SmsTemplateModel smsForStornoTemplateModel;
        private MultiselectComboActivitiesModel sMSSelectedActivitiesModel;
        private SelectableObject[] smsSelectedActivitiesTemp; //песочница для пользовательских установок отображаемых активитиес для SMS-уведомлений
        private SmsTemplateModel smsTemplateModel;
        private SelectableObject[] UserSelectedFreeTimeBlocksTemp; //песочница для пользовательских установок отображаемых подразделений для потчебого уведомления

        private MultiSelectCalendarsModel sMSForReminderSelectedCalendarsModel;
        private IDisposable sMSForReminderSelectedCalendarsGuidsSubscribtion;
        Guid[] smsForReminderSelectedCalendars;

    }
}
