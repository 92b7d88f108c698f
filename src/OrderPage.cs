/*
 * Collects delivery details for a goods exchange and submits them. SetData stores the item and
 * clears the form. Confirm checks each trimmed field, asks for confirmation, and passes an Order
 * to IntegralSupervise.On_AreaUnitExchange. That call's callback closes the loading view and
 * reports the result.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrderPage : MonoBehaviour 
{
	public Transform _Tran_InputPanel;


	public UIButton _Btn_Confirm;
	private UIButton Btn_Area;

	private UIInput Input_Name;
	private UIInput Input_Phone;
	private UIInput Input_Postcode;
	private UIInput Input_Area;
	private UIInput Input_Address;
	private AreaUnit AUnit;

	private UILabel Lab_Area;

	
	
	private void Awake()
	{

		// These child paths are fixed. The area text field sits under the Area button, which opens
		// the region picker.
		Input_Name = _Tran_InputPanel.FindChild("Name").GetComponent<UIInput>();
		Input_Phone = _Tran_InputPanel.FindChild("Phone").GetComponent<UIInput>();
		Input_Postcode = _Tran_InputPanel.FindChild("Postcode").GetComponent<UIInput>();
		Input_Area = _Tran_InputPanel.FindChild("Area/AreaInput").GetComponent<UIInput>();
		Input_Address = _Tran_InputPanel.FindChild("Address").GetComponent<UIInput>();
		Btn_Area = _Tran_InputPanel.FindChild("Area").GetComponent<UIButton>();

		EventDelegate.Set(_Btn_Confirm.onClick, On_BtnConfirm_Clicked);
		EventDelegate.Set(Btn_Area.onClick, On_BtnArea_Clicked);
	}

	public void SetData(AreaUnit aUnit)
	{
		AUnit = aUnit;
		
		Input_Name.value = string.Empty;
		Input_Phone.value = string.Empty;
		Input_Postcode.value = string.Empty;
		Input_Area.value = string.Empty;
		Input_Address.value = string.Empty;
	}

	private void On_BtnConfirm_Clicked()
	{

		// Fields are checked in the order name, phone, postcode, area, address, and the first
		// empty one stops with tip 24. Input made only of whitespace counts as empty.
		string nameStr = Input_Name.value.Trim();
		if(string.IsNullOrEmpty(nameStr))
		{
			ShowSupervise._Instance.ShowTip(24);
			return;
		}
		string phoneStr = Input_Phone.value.Trim();
		if(string.IsNullOrEmpty(phoneStr))
		{
			ShowSupervise._Instance.ShowTip(24);
			return;
		}
		string postcodeStr = Input_Postcode.value.Trim();
		if(string.IsNullOrEmpty(postcodeStr))
		{
			ShowSupervise._Instance.ShowTip(24);
			return;
		}
		string areaStr = Input_Area.value.Trim();
		if(string.IsNullOrEmpty(areaStr))
		{
			ShowSupervise._Instance.ShowTip(24);
			return;
		}
		string addressStr = Input_Address.value.Trim();
		if(string.IsNullOrEmpty(addressStr))
		{
			ShowSupervise._Instance.ShowTip(24);
			return;
		}


		ShowSupervise._Instance.ShowDialogBox(68, ()=>{

			ShowSupervise._Instance.ShowCenterLoading(transform);

			Order order = new Order();
			order.Name = nameStr;
			order.Phone = phoneStr;
			order.Postcode = postcodeStr;
			// The picked region goes into Address, and the typed street goes into DetailsAddress.
			order.Address = areaStr;
			order.DetailsAddress = addressStr;

			IntegralSupervise.GetInstance().On_AreaUnitExchange(AUnit, order, On_Exchange_Finshed);
		}, null);

	}

	private void On_BtnArea_Clicked()
	{
		// The first argument is true while no area has been picked yet.
		ShowSupervise._Instance.ShowRegionalChoice(string.IsNullOrEmpty(Input_Area.value), On_AreaSeleted_Finished, false);
	}

	private void On_AreaSeleted_Finished(string areatext)
	{
		Input_Area.value = areatext;
	}

	private void On_Exchange_Finshed(string id, int result, Dictionary<string, object> data)
	{
		ShowSupervise._Instance.CloseCenterLoading();

		if(result == 1)
		{
			ShowSupervise._Instance.ShowTip(65);

			// On success the order page is popped and AreaDetails receives the new
			// goodsConvertibilityTimes count. On failure the server's resultMsg is shown as the
			// tip.
			MainManagerController.Page.RemovePageFromStack();
			
			AreaDetails._Instance.On_OrderSubmit_Finished(int.Parse(data["goodsConvertibilityTimes"].ToString()));

		}else
		{
			ShowSupervise._Instance.ShowTip(data["resultMsg"].ToString());
		}
	}
}
