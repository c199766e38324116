/*
 * Builds one shared set of WPF SolidColorBrush objects that color a calendar view, its month
 * matrix, an appointment form and thirty-one numbered appointment styles. Field initializers first
 * create a small base palette, then the private constructor points most named UI roles at those
 * same palette objects and fills the appointment fill, frame and text brushes from predefined
 * Brushes or from color strings parsed by BrushConverter. GetCalendarBrushes builds the instance
 * on its first call and hands back that same object afterwards. GetAppBrushesDefs flattens the
 * appointment brushes into a 31-by-3 string table, one row per style.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using EBooking.EmbededFormsModels;

namespace EBooking
{
    /// <summary>
    /// Its only constructor is private, so the shared instance can only be obtained through
    /// GetCalendarBrushes. Every brush field is public and writable, so any holder of the instance
    /// can replace a brush and every later reader of that field sees the replacement.
    /// </summary>
    public class CalendarBrushes : IAppEmbededCalendarBrushes
    {
        /// <summary>
        /// Fill brush per appointment style number. The numbers run 0 through 29 plus 99. They are
        /// declared here in text order (0, 1, 10, 11 …) but assigned in numeric order in the
        /// constructor. GetAppBrushesDefs stores style N in row N, except style 99, which goes to
        /// row 30.
        /// </summary>
        public System.Windows.Media.SolidColorBrush AppointmentColor_0;
        public System.Windows.Media.SolidColorBrush AppointmentColor_1;
        public System.Windows.Media.SolidColorBrush AppointmentColor_10;
        public System.Windows.Media.SolidColorBrush AppointmentColor_11;
        public System.Windows.Media.SolidColorBrush AppointmentColor_12;
        public System.Windows.Media.SolidColorBrush AppointmentColor_13;
        public System.Windows.Media.SolidColorBrush AppointmentColor_14;
        public System.Windows.Media.SolidColorBrush AppointmentColor_15;
        public System.Windows.Media.SolidColorBrush AppointmentColor_16;
        public System.Windows.Media.SolidColorBrush AppointmentColor_17;
        public System.Windows.Media.SolidColorBrush AppointmentColor_18;
        public System.Windows.Media.SolidColorBrush AppointmentColor_19;
        public System.Windows.Media.SolidColorBrush AppointmentColor_2;
        public System.Windows.Media.SolidColorBrush AppointmentColor_20;
        public System.Windows.Media.SolidColorBrush AppointmentColor_21;
        public System.Windows.Media.SolidColorBrush AppointmentColor_22;
        public System.Windows.Media.SolidColorBrush AppointmentColor_23;
        public System.Windows.Media.SolidColorBrush AppointmentColor_24;
        public System.Windows.Media.SolidColorBrush AppointmentColor_25;
        public System.Windows.Media.SolidColorBrush AppointmentColor_26;
        public System.Windows.Media.SolidColorBrush AppointmentColor_27;
        public System.Windows.Media.SolidColorBrush AppointmentColor_28;
        public System.Windows.Media.SolidColorBrush AppointmentColor_29;
        public System.Windows.Media.SolidColorBrush AppointmentColor_3;
        public System.Windows.Media.SolidColorBrush AppointmentColor_4;
        public System.Windows.Media.SolidColorBrush AppointmentColor_5;
        public System.Windows.Media.SolidColorBrush AppointmentColor_6;
        public System.Windows.Media.SolidColorBrush AppointmentColor_7;
        public System.Windows.Media.SolidColorBrush AppointmentColor_8;
        public System.Windows.Media.SolidColorBrush AppointmentColor_9;
        public System.Windows.Media.SolidColorBrush AppointmentColor_99;
        /// <summary>
        /// Border brush per appointment style, with the same numbering as the fill brushes. The
        /// constructor sets each frame right after the fill with the same suffix, and
        /// GetAppBrushesDefs writes these brushes to column 1.
        /// </summary>
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_0;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_1;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_10;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_11;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_12;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_13;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_14;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_15;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_16;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_17;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_18;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_19;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_2;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_20;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_21;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_22;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_23;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_24;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_25;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_26;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_27;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_28;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_29;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_3;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_4;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_5;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_6;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_7;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_8;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_9;
        public System.Windows.Media.SolidColorBrush AppointmentFrameColor_99;
        /// <summary>
        /// Brush for text drawn on an appointment of each style. It is paired with the fill and
        /// frame by the shared number suffix and written to column 2 by GetAppBrushesDefs.
        /// </summary>
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_0;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_1;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_10;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_11;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_12;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_13;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_14;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_15;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_16;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_17;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_18;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_19;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_2;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_20;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_21;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_22;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_23;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_24;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_25;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_26;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_27;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_28;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_29;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_3;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_4;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_5;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_6;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_7;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_8;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_9;
        public System.Windows.Media.SolidColorBrush AppointmentTextColor_99;
        /// <summary>
        /// The general role brushes start here. The constructor sets each one to a brush_ palette
        /// object, except Title_2, so many roles share one instance. Changing the Color of a shared
        /// palette brush repaints every role that points at it, while assigning a new brush to one
        /// field affects only that role.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Background;
        public System.Windows.Media.SolidColorBrush Calen_area;
        public System.Windows.Media.SolidColorBrush Calen_frame;
        public System.Windows.Media.SolidColorBrush Calen_frame_cursor;
        public System.Windows.Media.SolidColorBrush Calen_frame_text;
        public System.Windows.Media.SolidColorBrush Calen_frame_text_wknd;
        public System.Windows.Media.SolidColorBrush Calen_frame_wknd;
        public System.Windows.Media.SolidColorBrush Calen_grid;
        public System.Windows.Media.SolidColorBrush Calen_time_steps;
        /// <summary>
        /// This work-segment role has only index 0. The constructor sets it to brush_9, the same
        /// object used for Calen_frame_text and Calen_frame_cursor.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Calen_work_seg_0;
        public System.Windows.Media.SolidColorBrush CheckBox_checked;
        public System.Windows.Media.SolidColorBrush CheckBox_unchecked;
        public System.Windows.Media.SolidColorBrush Cursor;
        public System.Windows.Media.SolidColorBrush Element_background;
        public System.Windows.Media.SolidColorBrush Element_background_pointed;
        public System.Windows.Media.SolidColorBrush Element_background_pressed;
        public System.Windows.Media.SolidColorBrush Element_foreground;
        public System.Windows.Media.SolidColorBrush Element_foreground_pointed;
        public System.Windows.Media.SolidColorBrush Element_foreground_pressed;
        /// <summary>
        /// The form background uses brush_11. Apart from the transparent brush_T, it is the only
        /// palette entry with alpha below 255, so whatever lies behind the form partly shows
        /// through it.
        /// </summary>
        public System.Windows.Media.SolidColorBrush FormApp_background;
        public System.Windows.Media.SolidColorBrush FormApp_button_background;
        public System.Windows.Media.SolidColorBrush FormApp_button_background_pointed;
        public System.Windows.Media.SolidColorBrush FormApp_button_background_pressed;
        public System.Windows.Media.SolidColorBrush FormApp_button_foreground;
        public System.Windows.Media.SolidColorBrush FormApp_button_foreground_pointed;
        public System.Windows.Media.SolidColorBrush FormApp_button_foreground_pressed;
        public System.Windows.Media.SolidColorBrush FormApp_checkbox_checked;
        public System.Windows.Media.SolidColorBrush FormApp_checkbox_unchecked;
        public System.Windows.Media.SolidColorBrush FormApp_label;
        public System.Windows.Media.SolidColorBrush FormApp_separator;
        public System.Windows.Media.SolidColorBrush FormApp_textbox_background;
        public System.Windows.Media.SolidColorBrush FormApp_textbox_background_readonly;
        public System.Windows.Media.SolidColorBrush FormApp_textbox_foreground;
        public System.Windows.Media.SolidColorBrush FormApp_title;
        /// <summary>
        /// The matrix header gets a separate weekend brush (brush_6) next to the normal header
        /// brush (brush_8), in the same way the calendar frames pair Calen_frame with
        /// Calen_frame_wknd.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Matrix_background;
        public System.Windows.Media.SolidColorBrush Matrix_cell_foreground_1;
        public System.Windows.Media.SolidColorBrush Matrix_cell_foreground_2;
        public System.Windows.Media.SolidColorBrush Matrix_current_date;
        public System.Windows.Media.SolidColorBrush Matrix_grid;
        public System.Windows.Media.SolidColorBrush Matrix_header_foreground;
        public System.Windows.Media.SolidColorBrush Matrix_header_foreground_wknd;
        public System.Windows.Media.SolidColorBrush Matrix_month_switch;
        public System.Windows.Media.SolidColorBrush Matrix_select_cell;
        public System.Windows.Media.SolidColorBrush Text_1;
        public System.Windows.Media.SolidColorBrush Text_2;
        /// <summary>
        /// The constructor assigns none of these ten fields. On the instance returned by
        /// GetCalendarBrushes they read as null until a caller sets them, so code that draws with
        /// them has to handle null.
        /// </summary>
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_0;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_1;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_2;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_3;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_4;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_5;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_6;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_7;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_8;
        public System.Windows.Media.SolidColorBrush TimeSegmentColor_9;
        public System.Windows.Media.SolidColorBrush Title_1;
        public System.Windows.Media.SolidColorBrush Title_2;
        /// <summary>
        /// Holds the single instance that GetCalendarBrushes creates lazily. Because the field is
        /// static, the instance lives as long as the application domain and is shared by all
        /// callers.
        /// </summary>
        private static CalendarBrushes brushes;
        /// <summary>
        /// Base palette. These initializers run before the constructor body, which is why the
        /// constructor can already copy brush_N into the role fields. brush_1 to brush_8 and
        /// brush_11 are new, unfrozen SolidColorBrush objects whose Color can be changed in place.
        /// brush_0, brush_9 and brush_T reuse predefined Brushes, which are frozen, so setting
        /// their Color throws InvalidOperationException.
        /// </summary>
        public SolidColorBrush brush_0 = System.Windows.Media.Brushes.Black;
        public SolidColorBrush brush_1 = new SolidColorBrush(Color.FromRgb(29, 44, 65));
        /// <summary>
        /// Color.FromArgb takes alpha first. This brush is therefore 208 of 255 opaque (about 82
        /// percent) over red 208, green 232, blue 255.
        /// </summary>
        public SolidColorBrush brush_11 = new SolidColorBrush(Color.FromArgb(208, 208, 232, 255));
        public SolidColorBrush brush_2 = new SolidColorBrush(Color.FromRgb(49, 74, 108));
        public SolidColorBrush brush_3 = new SolidColorBrush(Color.FromRgb(69, 104, 152));
        public SolidColorBrush brush_4 = new SolidColorBrush(Color.FromRgb(111, 145, 191));
        public SolidColorBrush brush_5 = new SolidColorBrush(Color.FromRgb(137, 165, 203));
        public SolidColorBrush brush_6 = new SolidColorBrush(Color.FromRgb(208, 219, 234));
        public SolidColorBrush brush_7 = new SolidColorBrush(Color.FromRgb(227, 234, 242));
        public SolidColorBrush brush_8 = new SolidColorBrush(Color.FromRgb(239, 242, 248));
        public SolidColorBrush brush_9 = System.Windows.Media.Brushes.White;
        public SolidColorBrush brush_T = System.Windows.Media.Brushes.Transparent;

        /// <summary>
        /// Runs once per process through GetCalendarBrushes. It assigns roles in three groups:
        /// general calendar and matrix roles from the palette, then the form roles, then the
        /// appointment styles. Because roles share palette instances, Background, Calen_grid,
        /// Matrix_background and FormApp_textbox_foreground all end up as the same brush_1 object.
        /// Comparing these fields by reference therefore treats them as equal.
        /// </summary>
        private CalendarBrushes()
        {
            this.Background = brush_1;                              // фон календаря
            this.Title_1 = brush_4;                                 // верхний цвет заголовка
            // Title_2 is the only general role given a brush of its own instead of a palette
            // entry, so no other field shares it.
            this.Title_2 = new SolidColorBrush(Color.FromRgb(240, 240, 240)); 		// нижний цвет заголовка

            this.Text_1 = brush_8;                                  // внутренних области календаря
            this.Text_2 = brush_6;                                  // внешних области

            this.Element_foreground = brush_4;                      // текст элементов вне области календаря
            // brush_T is the predefined transparent brush. An element at rest therefore paints no
            // background, and only its pointed (brush_2) and pressed (brush_4) states show a fill.
            this.Element_background = brush_T;                      // фон элемента
            this.Element_foreground_pointed = brush_7;              // выделенный текст элемента	
            this.Element_background_pointed = brush_2;              // выделенный фон элемента
            this.Element_foreground_pressed = brush_9;              // нажатый текст элемента	
            this.Element_background_pressed = brush_4;              // нажатый фон элемента
            
            this.CheckBox_checked = brush_6;                        // отмеченный флагчик
            this.CheckBox_unchecked = brush_4;                      // неотмеченный флагчик

            this.Cursor = brush_3;                                  // каретка текста
            this.Calen_area = brush_7;                              // внешняя область календаря
            this.Calen_grid = brush_1;                              // сетка календаря
            this.Calen_frame = brush_4;                             // рамки областей календаря
            // Weekday frames use brush_4 and weekend frames use brush_3. Only these two palette
            // entries tell the two apart, so making them the same color removes the weekend
            // distinction in the frames.
            this.Calen_frame_wknd = brush_3;                        // рамки областей календаря
            this.Calen_frame_text = brush_9;                        // текст в области календаря
            this.Calen_frame_text_wknd = brush_7;                   // текст в области календаря (выходной)
            // Frame text, frame cursor and Calen_work_seg_0 all use brush_9, the predefined white
            // brush. These three roles stay identical unless one of the fields is reassigned.
            this.Calen_frame_cursor = brush_9;                      // курсор в области календаря
            this.Calen_work_seg_0 = brush_9;                        // интервал в области календаря
            this.Calen_time_steps = brush_8;                        // подпись шага времени
            
            this.Matrix_background = brush_1;                       // фон матрицы календаря	
            this.Matrix_grid = brush_4;                             // линия сетки матрицы календаря	
            this.Matrix_select_cell = brush_2;                      // выделенная ячейка	
            this.Matrix_current_date = brush_6;                     // текущая дата	
            this.Matrix_month_switch = brush_4;                     // разграничитель между месяцами	
            this.Matrix_cell_foreground_1 = brush_9;                // ярлыки в ячейке	
            this.Matrix_cell_foreground_2 = brush_4;                // неактивные ярлыки в ячейке	
            this.Matrix_header_foreground = brush_8;                // заголовок матрицы календаря	
            this.Matrix_header_foreground_wknd = brush_6;           // заголовок матрицы календаря (выходной)	

            this.FormApp_background = brush_11;                     // Фон формы мероприятия календаря	
            this.FormApp_title = brush_9;                           // Заголовок формы мероприятия календаря	
            this.FormApp_separator = brush_9;                       // Разделить формы мероприятия календаря	
            this.FormApp_label = brush_9;                           // Подпись на форме мероприятия календаря	
            this.FormApp_textbox_foreground = brush_1;              // Текст в текстовом поле на форме мероприятия календаря	
            this.FormApp_textbox_background = brush_9;              // Фон текстового поля на форме мероприятия календаря	
            this.FormApp_textbox_background_readonly = brush_6;     // Фон заблокированного текстового поля	
            this.FormApp_checkbox_checked = brush_9;                // Отмеченный флагчик	
            this.FormApp_checkbox_unchecked = brush_2;              // Неотмеченный флагчик	
            this.FormApp_button_foreground = brush_9;               // Текст на кнопке	
            // Like Element_background, the form button is transparent at rest and only gains a
            // fill when pointed (brush_6) or pressed (brush_8).
            this.FormApp_button_background = brush_T;               // Фон кнопки	
            this.FormApp_button_foreground_pointed = brush_9;       // Выделенный текст на кнопке	
            this.FormApp_button_background_pointed = brush_6;       // Выделенный фон кнопки	
            this.FormApp_button_foreground_pressed = brush_4;       // Нажатый текст на кнопке	
            this.FormApp_button_background_pressed = brush_8;       // Нажатый фон кнопки

            // One converter parses every color string below. ConvertFromString returns object, so
            // each result is cast to SolidColorBrush. A string that is not a valid color makes
            // ConvertFromString throw. Since this runs inside the constructor, GetCalendarBrushes
            // would then throw before assigning its static field, leaving it null, so the next
            // call builds the instance again.
            BrushConverter c = new BrushConverter();

            // Style 0 mixes a predefined named brush for the fill with parsed #AARRGGBB strings
            // for frame and text. The same mix recurs through the styles, and both sources yield a
            // SolidColorBrush, so GetAppBrushesDefs reads them all the same way.
            AppointmentColor_0 = Brushes.LightSteelBlue;
            AppointmentFrameColor_0 = (SolidColorBrush)c.ConvertFromString("#FF8AA7CE");
            AppointmentTextColor_0 = (SolidColorBrush)c.ConvertFromString("#FF263E5E");

            AppointmentColor_1 = (SolidColorBrush)c.ConvertFromString("#FFFFDE6A");
            AppointmentFrameColor_1 = (SolidColorBrush)c.ConvertFromString("#FFFFC706");
            // The text brush for style 1 comes from the predefined Brushes and is frozen. Its
            // color can only be changed by assigning a new brush to the field, not by setting
            // Color.
            AppointmentTextColor_1 = Brushes.DarkRed;

            AppointmentColor_2 = (SolidColorBrush)c.ConvertFromString("#FF3E6395");
            AppointmentFrameColor_2 = (SolidColorBrush)c.ConvertFromString("#FF304D74");
            AppointmentTextColor_2 = (SolidColorBrush)c.ConvertFromString("#FFCFDBEB");

            AppointmentColor_3 = (SolidColorBrush)Brushes.Orange;
            AppointmentFrameColor_3 = (SolidColorBrush)c.ConvertFromString("#FFEA9800");
            AppointmentTextColor_3 = (SolidColorBrush)c.ConvertFromString("#FF462E00");

            AppointmentColor_4 = (SolidColorBrush)c.ConvertFromString("#FFB5E61D");
            AppointmentFrameColor_4 = (SolidColorBrush)c.ConvertFromString("#FF98C415");
            AppointmentTextColor_4 = (SolidColorBrush)c.ConvertFromString("#FF3F5109");
            
            AppointmentColor_5 = (SolidColorBrush)c.ConvertFromString("#FF309675");
            AppointmentFrameColor_5 = (SolidColorBrush)c.ConvertFromString("#FF2D8A6B");
            AppointmentTextColor_5 = Brushes.White;
            
            AppointmentColor_6 = Brushes.CornflowerBlue;
            AppointmentFrameColor_6 = (SolidColorBrush)c.ConvertFromString("#FF447EEA");
            AppointmentTextColor_6 = Brushes.White;
            
            AppointmentColor_7 = Brushes.Crimson;
            AppointmentFrameColor_7 = (SolidColorBrush)c.ConvertFromString("#FF990E2A");
            // "White" is a known color name rather than a hex string. BrushConverter accepts both
            // forms, so style 7 text has the same color as Brushes.White used for styles 5 and 6,
            // even though it is obtained another way.
            AppointmentTextColor_7 = (SolidColorBrush)c.ConvertFromString("White");

            AppointmentColor_8 = Brushes.Plum;
            AppointmentFrameColor_8 = (SolidColorBrush)c.ConvertFromString("#FF9B6F9A");
            AppointmentTextColor_8 = (SolidColorBrush)c.ConvertFromString("White");

            AppointmentColor_9 = Brushes.DarkCyan;
            AppointmentFrameColor_9 = (SolidColorBrush)c.ConvertFromString("#FF006161");
            AppointmentTextColor_9 = (SolidColorBrush)c.ConvertFromString("#FFCFFFFE");

            // Several styles reuse another style's exact color string. For example, style 10's
            // fill (#FF9BD4FF) is style 20's frame, and style 24's fill (#FFD7C2F8) is style 23's
            // frame. Editing one of these strings changes only that style, so the matching pair
            // then drifts apart.
            AppointmentColor_10 = (SolidColorBrush)c.ConvertFromString("#FF9BD4FF");
            AppointmentFrameColor_10 = (SolidColorBrush)c.ConvertFromString("#FF2F81F1");
            AppointmentTextColor_10 = (SolidColorBrush)c.ConvertFromString("#FF263E5E");
            
            AppointmentColor_11 = (SolidColorBrush)c.ConvertFromString("#FF00DD7D");
            AppointmentFrameColor_11 = (SolidColorBrush)c.ConvertFromString("#FF00BA61");
            AppointmentTextColor_11 = (SolidColorBrush)c.ConvertFromString("#FF263E5E");
            
            AppointmentColor_12 = (SolidColorBrush)c.ConvertFromString("#FFFFFF96");
            AppointmentFrameColor_12 = (SolidColorBrush)c.ConvertFromString("#FFFFEB3C");
            AppointmentTextColor_12 = (SolidColorBrush)c.ConvertFromString("#FF263E5E");
            
            AppointmentColor_13 = (SolidColorBrush)c.ConvertFromString("#FF90BDBD");
            AppointmentFrameColor_13 = (SolidColorBrush)c.ConvertFromString("#FF78AFAF");
            AppointmentTextColor_13 = (SolidColorBrush)c.ConvertFromString("#FF263E5E");
            
            AppointmentColor_14 = (SolidColorBrush)c.ConvertFromString("#FF83008A");
            AppointmentFrameColor_14 = (SolidColorBrush)c.ConvertFromString("#FF66006C");
            AppointmentTextColor_14 = (SolidColorBrush)c.ConvertFromString("White");
            
            AppointmentColor_15 = (SolidColorBrush)c.ConvertFromString("#FFA95465");
            AppointmentFrameColor_15 = (SolidColorBrush)c.ConvertFromString("#FF8C515D");
            AppointmentTextColor_15 = (SolidColorBrush)c.ConvertFromString("White");
            
            AppointmentColor_16 = (SolidColorBrush)c.ConvertFromString("#FFE37E81");
            AppointmentFrameColor_16 = (SolidColorBrush)c.ConvertFromString("#FFDE6568");
            AppointmentTextColor_16 = (SolidColorBrush)c.ConvertFromString("White");
            
            AppointmentColor_17= (SolidColorBrush)c.ConvertFromString("#FFD39C7B");
            AppointmentFrameColor_17 = (SolidColorBrush)c.ConvertFromString("#FFAC6539");
            AppointmentTextColor_17 = (SolidColorBrush)c.ConvertFromString("White");
            
            AppointmentColor_18 = (SolidColorBrush)c.ConvertFromString("#FF9D7FD0");
            AppointmentFrameColor_18 = (SolidColorBrush)c.ConvertFromString("#FF8468B5");
            AppointmentTextColor_18 = (SolidColorBrush)c.ConvertFromString("White");

            AppointmentColor_19 = (SolidColorBrush)c.ConvertFromString("#FF9EA336");
            AppointmentFrameColor_19 = (SolidColorBrush)c.ConvertFromString("#FF6E7126");
            AppointmentTextColor_19 = (SolidColorBrush)c.ConvertFromString("White");
            
            AppointmentColor_20= (SolidColorBrush)c.ConvertFromString("#FFC8E7FF");
            AppointmentFrameColor_20 = (SolidColorBrush)c.ConvertFromString("#FF9BD4FF");
            AppointmentTextColor_20 = (SolidColorBrush)c.ConvertFromString("#FF263E5E");

            AppointmentColor_21 = (SolidColorBrush)c.ConvertFromString("#FFCCFFCC");
            AppointmentFrameColor_21 = (SolidColorBrush)c.ConvertFromString("#FFCCFF66");
            AppointmentTextColor_21 = (SolidColorBrush)c.ConvertFromString("#FF263E5E");
            
            AppointmentColor_22 = (SolidColorBrush)c.ConvertFromString("#FFFFFFCC");
            AppointmentFrameColor_22 = (SolidColorBrush)c.ConvertFromString("#FFFFFF96");
            AppointmentTextColor_22 = (SolidColorBrush)c.ConvertFromString("#FF263E5E");
            
            AppointmentColor_23 = (SolidColorBrush)c.ConvertFromString("#FFF1ECFE");
            AppointmentFrameColor_23 = (SolidColorBrush)c.ConvertFromString("#FFD7C2F8");
            AppointmentTextColor_23 = (SolidColorBrush)c.ConvertFromString("#FF5A2F9C");
            
            AppointmentColor_24 = (SolidColorBrush)c.ConvertFromString("#FFD7C2F8");
            AppointmentFrameColor_24 = (SolidColorBrush)c.ConvertFromString("#FF9D7FD0");
            AppointmentTextColor_24 = (SolidColorBrush)c.ConvertFromString("#FF5A2F9C");
            
            AppointmentColor_25 = (SolidColorBrush)c.ConvertFromString("#FFCCD184");
            AppointmentFrameColor_25 = (SolidColorBrush)c.ConvertFromString("#FF6E7126");
            AppointmentTextColor_25 = (SolidColorBrush)c.ConvertFromString("#FF434343");
            
            // Styles 26 to 28 form a chain: style 27's fill equals style 26's frame (#FFFF7373),
            // and style 28's fill equals style 27's frame (#FFFF4040). Styles 27 and 28 also share
            // the text string #FFE0FFFF.
            AppointmentColor_26 = (SolidColorBrush)c.ConvertFromString("#FFFFB2B2");
            AppointmentFrameColor_26 = (SolidColorBrush)c.ConvertFromString("#FFFF7373");
            AppointmentTextColor_26 = (SolidColorBrush)c.ConvertFromString("#FF8B0000");

            AppointmentColor_27 = (SolidColorBrush)c.ConvertFromString("#FFFF7373");
            AppointmentFrameColor_27 = (SolidColorBrush)c.ConvertFromString("#FFFF4040");
            AppointmentTextColor_27 = (SolidColorBrush)c.ConvertFromString("#FFE0FFFF");

            AppointmentColor_28 = (SolidColorBrush)c.ConvertFromString("#FFFF4040");
            AppointmentFrameColor_28 = (SolidColorBrush)c.ConvertFromString("#FFFF0000");
            AppointmentTextColor_28 = (SolidColorBrush)c.ConvertFromString("#FFE0FFFF");
            
            AppointmentColor_29 = (SolidColorBrush)c.ConvertFromString("#FF434343");
            AppointmentFrameColor_29 = (SolidColorBrush)c.ConvertFromString("#FF000000");
            AppointmentTextColor_29 = (SolidColorBrush)c.ConvertFromString("#FFF0F0F0");
            
            // Style 99 lies outside the 0 to 29 run. It is built only from color names, with Gray
            // for both fill and frame, so its border has the same color as its fill.
            // GetAppBrushesDefs places it in row 30.
            AppointmentColor_99 = (SolidColorBrush)c.ConvertFromString("Gray");
            AppointmentFrameColor_99 = (SolidColorBrush)c.ConvertFromString("Gray");
            AppointmentTextColor_99 = (SolidColorBrush)c.ConvertFromString("Black");
        }

        /// <summary>
        /// Returns the shared instance, building it only when the static field is still null. Every
        /// later call returns the same object, so field changes made by one caller are seen by all.
        /// Nothing here clears the field, so the instance is never rebuilt once a construction has
        /// succeeded.
        /// </summary>
        public static CalendarBrushes GetCalendarBrushes()
        {
            if (brushes == null)
                brushes = new CalendarBrushes();
            return brushes;
        }

        /// <summary>
        /// Produces a table with one row per appointment style and three columns: fill, frame and
        /// text. Each cell holds the text returned by that brush's ToString. A new array is built
        /// on every call, so callers can modify it without touching the brushes, but it only
        /// reflects brush values at the moment of the call.
        /// </summary>
        public string[,] GetAppBrushesDefs()
        {
            // Rows 0 to 29 hold styles 0 to 29, and row 30 holds style 99. A caller looking up
            // style 99 must use row 30. Using style 30 directly as a row index silently returns
            // style 99's row, and numbers 31 to 98 or above 99 fall outside the array and throw
            // IndexOutOfRangeException.
            string[,] BrushesDefs = new string[31, 3];
            // Column 0 receives the fills. SolidColorBrush.ToString gives the brush color as text,
            // so a brush parsed from "#FFFFDE6A" comes back as "#FFFFDE6A", and a predefined brush
            // such as LightSteelBlue comes back in the same hex form rather than as its name.
            BrushesDefs[0, 0] = this.AppointmentColor_0.ToString();
            BrushesDefs[1, 0] = this.AppointmentColor_1.ToString();
            BrushesDefs[2, 0] = this.AppointmentColor_2.ToString();
            BrushesDefs[3, 0] = this.AppointmentColor_3.ToString();
            BrushesDefs[4, 0] = this.AppointmentColor_4.ToString();
            BrushesDefs[5, 0] = this.AppointmentColor_5.ToString();
            BrushesDefs[6, 0] = this.AppointmentColor_6.ToString();
            BrushesDefs[7, 0] = this.AppointmentColor_7.ToString();
            BrushesDefs[8, 0] = this.AppointmentColor_8.ToString();
            BrushesDefs[9, 0] = this.AppointmentColor_9.ToString();
            BrushesDefs[10, 0] = this.AppointmentColor_10.ToString();
            BrushesDefs[11, 0] = this.AppointmentColor_11.ToString();
            BrushesDefs[12, 0] = this.AppointmentColor_12.ToString();
            BrushesDefs[13, 0] = this.AppointmentColor_13.ToString();
            BrushesDefs[14, 0] = this.AppointmentColor_14.ToString();
            BrushesDefs[15, 0] = this.AppointmentColor_15.ToString();
            BrushesDefs[16, 0] = this.AppointmentColor_16.ToString();
            BrushesDefs[17, 0] = this.AppointmentColor_17.ToString();
            BrushesDefs[18, 0] = this.AppointmentColor_18.ToString();
            BrushesDefs[19, 0] = this.AppointmentColor_19.ToString();
            BrushesDefs[20, 0] = this.AppointmentColor_20.ToString();
            BrushesDefs[21, 0] = this.AppointmentColor_21.ToString();
            BrushesDefs[22, 0] = this.AppointmentColor_22.ToString();
            BrushesDefs[23, 0] = this.AppointmentColor_23.ToString();
            BrushesDefs[24, 0] = this.AppointmentColor_24.ToString();
            BrushesDefs[25, 0] = this.AppointmentColor_25.ToString();
            BrushesDefs[26, 0] = this.AppointmentColor_26.ToString();
            BrushesDefs[27, 0] = this.AppointmentColor_27.ToString();
            BrushesDefs[28, 0] = this.AppointmentColor_28.ToString();
            BrushesDefs[29, 0] = this.AppointmentColor_29.ToString();
            BrushesDefs[30, 0] = this.AppointmentColor_99.ToString();

            // Column 1 receives the frames in the same row order, with row 30 again belonging to
            // style 99. Each row therefore holds the fill, frame and text of one style.
            BrushesDefs[0, 1] = this.AppointmentFrameColor_0.ToString();
            BrushesDefs[1, 1] = this.AppointmentFrameColor_1.ToString();
            BrushesDefs[2, 1] = this.AppointmentFrameColor_2.ToString();
            BrushesDefs[3, 1] = this.AppointmentFrameColor_3.ToString();
            BrushesDefs[4, 1] = this.AppointmentFrameColor_4.ToString();
            BrushesDefs[5, 1] = this.AppointmentFrameColor_5.ToString();
            BrushesDefs[6, 1] = this.AppointmentFrameColor_6.ToString();
            BrushesDefs[7, 1] = this.AppointmentFrameColor_7.ToString();
            BrushesDefs[8, 1] = this.AppointmentFrameColor_8.ToString();
            BrushesDefs[9, 1] = this.AppointmentFrameColor_9.ToString();
            BrushesDefs[10, 1] = this.AppointmentFrameColor_10.ToString();
            BrushesDefs[11, 1] = this.AppointmentFrameColor_11.ToString();
            BrushesDefs[12, 1] = this.AppointmentFrameColor_12.ToString();
            BrushesDefs[13, 1] = this.AppointmentFrameColor_13.ToString();
            BrushesDefs[14, 1] = this.AppointmentFrameColor_14.ToString();
            BrushesDefs[15, 1] = this.AppointmentFrameColor_15.ToString();
            BrushesDefs[16, 1] = this.AppointmentFrameColor_16.ToString();
            BrushesDefs[17, 1] = this.AppointmentFrameColor_17.ToString();
            BrushesDefs[18, 1] = this.AppointmentFrameColor_18.ToString();
            BrushesDefs[19, 1] = this.AppointmentFrameColor_19.ToString();
            BrushesDefs[20, 1] = this.AppointmentFrameColor_20.ToString();
            BrushesDefs[21, 1] = this.AppointmentFrameColor_21.ToString();
            BrushesDefs[22, 1] = this.AppointmentFrameColor_22.ToString();
            BrushesDefs[23, 1] = this.AppointmentFrameColor_23.ToString();
            BrushesDefs[24, 1] = this.AppointmentFrameColor_24.ToString();
            BrushesDefs[25, 1] = this.AppointmentFrameColor_25.ToString();
            BrushesDefs[26, 1] = this.AppointmentFrameColor_26.ToString();
            BrushesDefs[27, 1] = this.AppointmentFrameColor_27.ToString();
            BrushesDefs[28, 1] = this.AppointmentFrameColor_28.ToString();
            BrushesDefs[29, 1] = this.AppointmentFrameColor_29.ToString();
            BrushesDefs[30, 1] = this.AppointmentFrameColor_99.ToString();

            // Column 2 receives the text brushes. If a caller has set any appointment field to
            // null, its ToString call here throws NullReferenceException. The constructor sets all
            // 93 appointment fields (31 styles by 3 roles), so a freshly built instance fills
            // every cell.
            BrushesDefs[0, 2] = this.AppointmentTextColor_0.ToString();
            BrushesDefs[1, 2] = this.AppointmentTextColor_1.ToString();
            BrushesDefs[2, 2] = this.AppointmentTextColor_2.ToString();
            BrushesDefs[3, 2] = this.AppointmentTextColor_3.ToString();
            BrushesDefs[4, 2] = this.AppointmentTextColor_4.ToString();
            BrushesDefs[5, 2] = this.AppointmentTextColor_5.ToString();
            BrushesDefs[6, 2] = this.AppointmentTextColor_6.ToString();
            BrushesDefs[7, 2] = this.AppointmentTextColor_7.ToString();
            BrushesDefs[8, 2] = this.AppointmentTextColor_8.ToString();
            BrushesDefs[9, 2] = this.AppointmentTextColor_9.ToString();
            BrushesDefs[10, 2] = this.AppointmentTextColor_10.ToString();
            BrushesDefs[11, 2] = this.AppointmentTextColor_11.ToString();
            BrushesDefs[12, 2] = this.AppointmentTextColor_12.ToString();
            BrushesDefs[13, 2] = this.AppointmentTextColor_13.ToString();
            BrushesDefs[14, 2] = this.AppointmentTextColor_14.ToString();
            BrushesDefs[15, 2] = this.AppointmentTextColor_15.ToString();
            BrushesDefs[16, 2] = this.AppointmentTextColor_16.ToString();
            BrushesDefs[17, 2] = this.AppointmentTextColor_17.ToString();
            BrushesDefs[18, 2] = this.AppointmentTextColor_18.ToString();
            BrushesDefs[19, 2] = this.AppointmentTextColor_19.ToString();
            BrushesDefs[20, 2] = this.AppointmentTextColor_20.ToString();
            BrushesDefs[21, 2] = this.AppointmentTextColor_21.ToString();
            BrushesDefs[22, 2] = this.AppointmentTextColor_22.ToString();
            BrushesDefs[23, 2] = this.AppointmentTextColor_23.ToString();
            BrushesDefs[24, 2] = this.AppointmentTextColor_24.ToString();
            BrushesDefs[25, 2] = this.AppointmentTextColor_25.ToString();
            BrushesDefs[26, 2] = this.AppointmentTextColor_26.ToString();
            BrushesDefs[27, 2] = this.AppointmentTextColor_27.ToString();
            BrushesDefs[28, 2] = this.AppointmentTextColor_28.ToString();
            BrushesDefs[29, 2] = this.AppointmentTextColor_29.ToString();
            BrushesDefs[30, 2] = this.AppointmentTextColor_99.ToString();
            // The returned array has GetLength(0) equal to 31 and GetLength(1) equal to 3, and
            // each call produces a separate array.
            return BrushesDefs;
        }
    }
}
