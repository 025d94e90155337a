using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using WELLERO.PropertiesOfVisuals;
using WELLERO.VectorSubElements;
using Utils.Extensions;
using Utils.Localisation;

namespace WELLERO.Model
{
    /// <summary>
    /// Объект, описывающий свойства создаваемого вектора
    /// Этот объект можно "положить" на форму, для отображения
    /// </summary>
    public class VDProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// Коллекция векторных элементов
        /// </summary>
        private ObservableCollection<VEInVDProperties> fVectorElements;

        /// <summary>
        /// Событие изменения какого-либо свойства
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Обработчик для оповещения клиентов о том, что одно из свойство 
        /// объекта изменилось
        /// </summary>
        /// <param name="propertyName">Имя свойства</param>
        private void OnPropertyChanged(string propertyName)
        {
            // Это условие содержит проверку, предупреждающую об опечатках
            VerifyPropertyName(propertyName);
            // The local copy keeps a handler removed after the null check from causing a null
            // call.
            var handler = PropertyChanged;                      // For thread safety
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Проверка правильности имени свойства
        /// </summary>
        /// <param name="propertyName">Имя свойства</param>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // This call exists only in DEBUG builds. A name that isn't a public property
                // throws here.
                string msg = WELLERO_Res.InvalidPropertyName + propertyName;
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public VDProperties()
        {
            VectorElements = new ObservableCollection<VEInVDProperties>();
            // Any add, remove or reset in this collection raises PropertyChanged for
            // VectorElements.
            VectorElements.CollectionChanged += VectorElements_CollectionChanged;
        }

        /// <summary>
        /// Очистка контейнера
        /// </summary>
        public void Clear()
        {
            // Each wrapper is cleared while still in the collection. The collection's Clear then
            // raises one Reset notification.
            foreach (VEInVDProperties viv in VectorElements)
                viv.Clear();
            VectorElements.Clear();
        }

        /// <summary>
        /// Получение/установка коллекции векторных элементов
        /// </summary>
        public ObservableCollection<VEInVDProperties> VectorElements
        {
            get { return fVectorElements; }
            set
            {
                // Assigning the same instance raises no notification.
                if (fVectorElements == value)
                    return;

                fVectorElements = value;
                OnPropertyChanged("VectorElements");
            }
        }

        /// <summary>
        /// Обработчик событий об изменения коллекции элементов
        /// Передает это событие кому нужно
        /// </summary>
        private void VectorElements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("VectorElements");
        }

        /// <summary>
        /// Добавление векторного элемента с некоторыми дополнительными (оболочочными)
        /// свойствами
        /// </summary>
        /// <param name="veInVDToAdd"></param>
        public void AddVEInVDProperties(VEInVDProperties veInVDToAdd)
        {
            VectorElements.Add(veInVDToAdd);
        }

        /// <summary>
        /// Вспомогательный класс, для хранения объектов, на которые мы как-то опосредованно
        /// указываем - сразу два сразу
        /// </summary>
        public class SelectorHelper
        {
            /// <summary>
            /// Оболочка векторного элемента
            /// </summary>
            public VEInVDProperties VE { get; set; }

            /// <summary>
            /// Векторная подэлемент
            /// </summary>
            public VSEInVEProperties VSE { get; set; }

            /// <summary>
            /// Свойства векторного элемента
            /// </summary>
            public PropertiesOfVisual PropertiesOfVisual { get; set; }
        }

        /// <summary>
        /// Получение контейнера, содержащего описание всех параметров элементов на опорном слое,
        /// которые интересны нам на данный момент и находятся в текущей точке
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public SelectorHelper SelectVisualUnderPoint(Point point)
        {
            IEnumerable<VEInVDProperties> vieSelector =
                from v in VectorElements
                where v.FixedBoundingRect.Contains(point)
                select v;

            // Materialised once so that Any and the loop below don't each re-run the filter.
            VEInVDProperties[] vieSelectorList = vieSelector as VEInVDProperties[] ?? vieSelector.ToArray();

            // Null when no element bounds contain the point, so callers must check for null.
            if (!vieSelectorList.Any())
                return null;

            // Elements are scanned in collection order and the first hit returns, so among
            // overlapping elements the earlier one wins.
            foreach (VEInVDProperties viv in vieSelectorList)
            {
                if (!viv.Visible)
                    continue;

                if (!viv.FixedBoundingRect.Contains(point))
                    continue;

                // Sub-elements are scanned last to first, so a later match in the collection beats
                // an earlier one.
                foreach (var vse in viv.VE.VectorSubElements.Reverse())
                {
                    if (!vse.FixedBoundingRect.Contains(point) ||
                        !vse.ActualIsVisible(viv.VE.GetCurrentPreset()))
                        continue;

                    // The default preset's change is the fallback transform. It is replaced below
                    // only when the current preset exists and has a change for this sub-element.
                    Preset defaultPreset = viv.VE.GetDefaultPreset();

                    PresetVSEChanges presetVSEChanges = defaultPreset.GetChangeFor(vse.Name);

                    Point center = vse.VSE.BoundingRect.GetCenterPoint();

                    // The pivot is moved by the same translation because rotation and mirroring
                    // come after the translate in the group. Example: a bounds center of (30, 30)
                    // with TranslateX 5 pivots at (35, 30).
                    center.Offset(presetVSEChanges.TranslateX, presetVSEChanges.TranslateY);
                    GeneralTransform generalTransform = CalcInversedTransform(presetVSEChanges, center);

                    Preset preset = viv.VE.GetCurrentPreset();

                    if (preset != null)
                    {
                        PresetVSEChanges ch = preset.GetChangeFor(vse.Name);
                        if (ch != null)
                        {
                            Point center2 = vse.VSE.BoundingRect.GetCenterPoint();
                            center2.Offset(ch.TranslateX, ch.TranslateY);
                            generalTransform = CalcInversedTransform(ch, center2);
                        }
                    }

                    // Последовательность расчетов здесь - сначала инвертирование по состоянию,
                    // а потом нормализация по глобальному смещению

                    // Смещение
                    double strippedTranslateX = viv.TranslateX;
                    // The element's own translation is removed before the sub-element inverse is
                    // applied, in the order the comment above states.
                    double strippedTranslateY = viv.TranslateY;

                    Point stripedPoint = new Point(
                        point.X - strippedTranslateX,
                        point.Y - strippedTranslateY);

                    // Инверсируем точку для поиска по наше состоянию отображения
                    stripedPoint = generalTransform.Transform(stripedPoint);

                    // Считаем границу, с учетом наших предпочтений
                    Rect bounds = viv.FixedBoundingRect;
                    bounds.Offset((-1 - strippedTranslateX), ((-1)*strippedTranslateY));

                    Point p1 = bounds.TopLeft;
                    Point p2 = bounds.BottomRight;

                    p1 = generalTransform.Transform(p1);
                    p2 = generalTransform.Transform(p2);

                    bounds = new Rect(p1, p2);

                    // At 180 and 270 the point is turned a further 180 degrees about the
                    // transformed bounds' center. 90 and other angles leave the point as it is.
                    if (viv.Rotate == 180 || viv.Rotate == 270)
                    {
                        Matrix matrix = new Matrix();
                        matrix.RotateAt(-180, bounds.GetCenterPoint().X, bounds.GetCenterPoint().Y);
                        stripedPoint = matrix.Transform(stripedPoint);
                    }

                    // With a single entry it is returned without testing the transformed point
                    // against it. The sub-element bounding rect check is the only test.
                    if (vse.VSE.Properties.Length == 1)
                    {
                        return new SelectorHelper
                        {
                            VE = viv,
                            VSE = vse,
                            PropertiesOfVisual = vse.VSE.Properties[0]
                        };
                    }

                    // The first entry whose Contains accepts the transformed point wins. If none
                    // does, the scan moves on to the next sub-element.
                    foreach (var pov in vse.VSE.Properties)
                    {
                        if (pov.Contains(stripedPoint))
                        {
                            return new SelectorHelper
                            {
                                VE = viv,
                                VSE = vse,
                                PropertiesOfVisual = pov
                            };
                        }
                    }
                }
            }

            // Null also when elements contain the point but no visible sub-element matched.
            return null;
        }

        /// <summary>
        /// Выделить все элементы, попадающие внутрь прямоугольника
        /// </summary>
        /// <param name="rect">Прямоугольник, описывающий область выделения</param>
        /// <returns>Коллекция выделенных элементов или null, если ничего не выделено</returns>
        public List<VEInVDProperties> SelectVisualInsideRectangle(Rect rect)        
        {
            List<VEInVDProperties> list = new List<VEInVDProperties>();

            foreach (VEInVDProperties viv in VectorElements)
            {
                if (!viv.Visible)
                    continue;

                if (!viv.FixedBoundingRect.IntersectsWith(rect))
                    continue;

                list.Add(viv);
            }

            // An empty result comes back as null, not as an empty list. An intersection is enough,
            // so partly covered elements are included.
            return list.Count == 0 ? null : list;
        }

        /// <summary>
        /// Хелпер, который помогает найти - куда мы попали - на фоновый слой, на векторный
        /// элемент или на его подттвермы в указанной точке
        /// </summary>
        public SelectorHelper SelectClickableUnderPoint(Point point)
        {
            foreach (VEInVDProperties vieVisual in VectorElements)
            {
                if (!vieVisual.Visible ||
                    !vieVisual.FixedBoundingRect.Contains(point))
                    continue;

                // Unlike SelectVisualUnderPoint, sub-elements go in forward order. The first
                // visible Clickable under the point wins, and PropertiesOfVisual stays null.
                foreach (VSEInVEProperties vSEInVe in vieVisual.VE.VectorSubElements)
                {
                    if (!vSEInVe.FixedBoundingRect.Contains(point) ||
                        !vSEInVe.ActualIsVisible(vieVisual.VE.GetCurrentPreset()))
                        continue;

                    if (vSEInVe.Type != VectorSubElementType.Clickable)
                        continue;

                    return new SelectorHelper
                    {
                        VE = vieVisual,
                        VSE = vSEInVe,
                        PropertiesOfVisual = null
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Достать данные по элементу под курсором
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public DataOfElementUnderCursor GetDataOfElementUnderCursor(Point point, bool considerClickables)
        {
            string tooltip = null;
            foreach (VEInVDProperties viv in VectorElements)
            {
                // Warning icons are tested before the visibility and bounds checks. So an icon hit
                // returns even for a hidden element or outside its bounds, and the connection icon
                // beats the battery one.
                if (viv.HasProblemWithConnection)
                {
                    if (viv.RectForConnectionProblemIcon.Contains(point))
                        return new DataOfElementUnderCursor
                        {
                            Tooltip = null,
                            IsIconWithConnectionProblem = true,
                            IsIconWithBatteryProblem = false,
                            VE = viv
                        };
                }

                if (viv.HasProblemWithBattery)
                {
                    if (viv.RectForBatteryProblemIcon.Contains(point))
                        return new DataOfElementUnderCursor
                        {
                            Tooltip = null,
                            IsIconWithConnectionProblem= false,
                            IsIconWithBatteryProblem = true,
                            VE = viv
                        };
                }

                if (!viv.Visible || !viv.FixedBoundingRect.Contains(point))
                    continue;

                // The tooltip is overwritten by every later match across elements and
                // sub-elements, so the last match wins.
                if (!viv.VE.ToolTip.IsNullOrEmpty())
                    tooltip = viv.VE.ToolTip.Phrase;

                foreach (VSEInVEProperties vSEInVe in viv.VE.VectorSubElements)
                {
                    if (!vSEInVe.FixedBoundingRect.Contains(point) ||
                        !vSEInVe.ActualIsVisible(viv.VE.GetCurrentPreset()))
                        continue;

                    // Without considerClickables, clickable sub-elements never supply a tooltip.
                    if (!considerClickables &&
                        vSEInVe.Type == VectorSubElementType.Clickable)
                        continue;

                    if (!vSEInVe.ToolTip.IsNullOrEmpty())
                    {
                        tooltip = vSEInVe.ToolTip.Phrase;
                        // A clickable's tooltip stops this element's sub-element scan, so later
                        // sub-elements can't replace it. Later elements still can.
                        if (considerClickables &&
                            vSEInVe.Type == VectorSubElementType.Clickable)
                            break;
                    }
                }

                // Each '|' becomes a line break. Repeating this on later passes changes nothing,
                // since the text no longer holds '|'.
                if (tooltip != null)
                    tooltip = tooltip.Replace("|", Environment.NewLine);
            }

            // Both icon flags are false and VE is null here. Tooltip is null when nothing supplied
            // one.
            return new DataOfElementUnderCursor
            {
                Tooltip = tooltip
            };
        }

        /// <summary>
        /// Вспомогательный класс, с целью не городить огород с out-параметрами
        /// </summary>
        public class DataOfElementUnderCursor
        {
            /// <summary>
            /// Тултип для возврата
            /// </summary>
            public string Tooltip { get; set; }

            /// <summary>
            /// Признак того, что мы показываем предупредительную иконку
            /// рядом с элементом, для которого нет соединения
            /// </summary>
            public bool IsIconWithConnectionProblem { get; set; }

            /// <summary>
            /// Признак того, что мы показываем предупредительную иконку
            /// рядом с элементом, у которого проблема с батареей
            /// </summary>
            public bool IsIconWithBatteryProblem { get; set; }

            /// <summary>
            /// Векторное отображение, к которому относится предупредительная иконка
            /// </summary>
            public VEInVDProperties VE { get; set; }
        }

        /// <summary>
        /// Рассчитать дополнительное преобразование - трансформацию
        /// (из-за изменения состояния новое состояние)
        /// </summary>
        /// <param name="changes">Изменения, которые нам необходимо учесть при смене состояния</param>
        /// <returns>Преобразование (трансформация или варп-трансформация), которое преобразует положения курсора
        /// в экранных координатах в те, что отображены на картинке</returns>
        private GeneralTransform CalcInversedTransform(PresetVSEChanges changes, Point centerPoint)
        {            
            double centerX = centerPoint.X;
            double centerY = centerPoint.Y;

            var translateTransform = new TranslateTransform(changes.TranslateX, changes.TranslateY);
            var rotateTransform = new RotateTransform(changes.RotateAngle, centerX, centerY);

            double mirrorX = 1;
            double mirrorY = 1;

            switch (changes.Mirror)
            {
                case MirrorType.LeftToRight:
                    mirrorX *= -1;
                    break;
                case MirrorType.TopToBottom:
                    mirrorY *= -1;
                    break;
                case MirrorType.Both:
                    mirrorX *= -1;
                    mirrorY *= -1;
                    break;
            }

            // Factors are only +1 or -1, so this mirrors about the center without resizing. A
            // Mirror value not listed above leaves both factors at 1.
            var scaleTransform = new ScaleTransform(mirrorX, mirrorY, centerX, centerY);

            TransformGroup tg = new TransformGroup();
            tg.Children.Add(translateTransform);
            tg.Children.Add(rotateTransform);
            tg.Children.Add(scaleTransform);

            // The group applies translate, then rotate about the center, then mirror about the
            // center, so its inverse maps a drawn position back onto the unchanged geometry.
            // Translate, rotate and a ±1 scale are always invertible, so the inverse exists.
            // Example: translate (10, 0) with no rotation or mirror maps (50, 20) back to (40,
            // 20).
            return tg.Inverse;
        }
    }
}
